using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// Entry with an icon beside its text: Image names a drawable (e.g. "password",
    /// "tachometer") and ImageColor tints it. A platform renderer draws the icon.
    /// </summary>
    public class RalronexEntry : Entry
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(RalronexEntry), string.Empty);

        public static readonly BindableProperty ImageColorProperty =
            BindableProperty.Create(nameof(ImageColor), typeof(Color), typeof(RalronexEntry), Color.Default);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public Color ImageColor
        {
            get { return (Color)GetValue(ImageColorProperty); }
            set { SetValue(ImageColorProperty, value); }
        }
    }
}
