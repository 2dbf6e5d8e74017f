/*
 * Xamarin.Forms page whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class MedicalDevicesPage : ContentPage
    {
        public MedicalDevicesPage()
        {
            // Builds the XAML-declared controls; without it the page stays empty.
            InitializeComponent();
        }
    }
}
