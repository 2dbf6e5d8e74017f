/*
 * Builds the row template for a device list on this page, where each row shows a 45-unit image
 * beside a title label, both bound to properties of the row's item.
 */
using Xamarin.Forms;
using JalviVo.ViewModels;
using Xamarin.Forms.Xaml;
using JalviVo.Services;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBloodPressurePage : ContentPage
    {
        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var deviceImage = new Image
                {
                    HeightRequest = 45d,
                    WidthRequest = 45d
                };
                // The converter is looked up each time the template creates a row; if the key
                // isn't found, the binding has no converter and DeviceImage is passed to Source
                // unchanged.
                deviceImage.SetBinding(Image.SourceProperty,
                    new Binding("DeviceImage", converter: FindConverter("base64ToImageSourceConverterResource")));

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

        /// <summary>
        /// Page resources are searched before application resources, so a page entry with the same
        /// key wins; a found value that isn't an IValueConverter yields null.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
