/*
 * Exports a Xamarin.Forms effect that removes a picker's native padding and centres its text. The
 * assembly attributes register it under the id "JalviVo.RemovePaddingFromPickerEffect", which
 * shared XAML or code must use to attach it.
 */
using Android.Views;
using JalviVo.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("JalviVo")]
[assembly: ExportEffect(typeof(JalviVo.Droid.Effects.RemovePaddingFromPickerEffect), "RemovePaddingFromPickerEffect")]

namespace JalviVo.Droid.Effects
{
    class RemovePaddingFromPickerEffect : PlatformEffect
    {

        #region Overridden Methods 

        protected override void OnAttached()
        {
            // All four sides are zeroed. The null check covers an effect attached before a native
            // control exists.
            Control?.SetPadding(0, 0, 0, 0);
            if (Control != null)
            {
                Control.TextAlignment = global::Android.Views.TextAlignment.Center;
            }
        }

        /// <summary>
        /// Nothing is restored on detach, so the zero padding and centred text stay on the control.
        /// </summary>
        protected override void OnDetached()
        {
        }

        #endregion
    }
}
