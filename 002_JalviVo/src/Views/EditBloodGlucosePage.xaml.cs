/*
 * Sets up the page's device picker template and keeps the device image viewer hidden whenever it
 * has no image source.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace JalviVo.Views
{
    public partial class EditBloodGlucosePage : ContentPage
    {
        public EditBloodGlucosePage()
        {
            InitializeComponent();            
            // Must follow InitializeComponent, which creates DeviceComboBox.
            DeviceComboBox.ItemTemplate = CreateDeviceItemTemplate();
        }

        private void DeviceImage_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeviceImageViewer.IsVisible = DeviceImageViewer.Source != null;
        }
    }
}
