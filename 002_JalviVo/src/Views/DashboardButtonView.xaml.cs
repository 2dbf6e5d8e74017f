/*
 * Code-behind for a reusable Xamarin.Forms view whose content comes entirely from its compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ffimageloading = FFImageLoading.Forms;
namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardButtonView : ContentView
    {
        public DashboardButtonView()
        {
            // Builds the XAML-declared children, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
