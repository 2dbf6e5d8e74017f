using Xamarin.Forms;

namespace JalviVo.Effects
{
    /// <summary>
    /// Removes the platform's inner padding from a Picker; the platform effect registered as
    /// "JalviVo.RemovePaddingFromPickerEffect" does the work.
    /// </summary>
    public class RemovePaddingFromPickerEffect : RoutingEffect
    {
        public RemovePaddingFromPickerEffect() : base("JalviVo.RemovePaddingFromPickerEffect")
        {
        }
    }
}
