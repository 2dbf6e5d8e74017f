/*
 * Code-behind for a Xamarin.Forms page that loads its XAML layout and hides the image viewer
 * whenever it has no source.
 */
namespace JalviVo.Views
{
    using System.ComponentModel;
    using Xamarin.Forms;

    public partial class EditWeightPage : ContentPage
    {
        public EditWeightPage()
        {
            this.InitializeComponent();
        }

        private void DeviceImage_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rechecked on every property change this handler receives, so clearing Source hides
            // the viewer and setting one shows it again.
            DeviceImageViewer.IsVisible = DeviceImageViewer.Source != null;
        }
    }
}
