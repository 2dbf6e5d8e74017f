/*
 * Login screen that overrides the hardware back button to navigate to the phone-number login page
 * through Prism instead of leaving.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        readonly INavigationService _navigationService;

        public LoginPage(INavigationService navigationService)
        {
            _navigationService = navigationService;
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            _navigationService.NavigateAsync("/LoginByPhoneNumberPage");
            // Returning true marks the back press as handled, so Xamarin.Forms does not also pop
            // this page.
            return true;
        }
    }
}
