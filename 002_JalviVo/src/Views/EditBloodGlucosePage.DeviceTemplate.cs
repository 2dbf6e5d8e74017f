/*
 * Builds in code the item template that shows a device as a 45-unit image beside its title, bound
 * to each item's DeviceImage and DeviceTitle. The image converter is looked up by key in the
 * page's resources first, then in the application's.
 */
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class EditBloodGlucosePage : ContentPage
    {
        private const string Base64ToImageSourceConverterKey = "base64ToImageSourceConverterResource";

        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var deviceImage = new Image
                {
                    HeightRequest = 45d,
                    WidthRequest = 45d
                };
                // The lookup runs each time the template builds an item's view; if it finds
                // nothing, the converter is null and DeviceImage is passed to Source unconverted.
                deviceImage.SetBinding(Image.SourceProperty,
                    new Binding("DeviceImage", converter: FindConverter(Base64ToImageSourceConverterKey)));

                var deviceTitle = new Label();
                deviceTitle.SetBinding(Label.TextProperty, "DeviceTitle");

                return new StackLayout
                {
                    Padding = new Thickness(10d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    Children = { deviceImage, deviceTitle }
                };
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // A page entry with this key wins, and if that entry is not an IValueConverter the
            // result is null without checking the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
