using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace JalviVo.Views
{
    public partial class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage()
        {
            // Loading the XAML also sets the autowired view model as BindingContext.
            InitializeComponent();
        }
    }
}
