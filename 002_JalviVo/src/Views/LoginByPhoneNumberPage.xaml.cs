/*
 * Login page that intercepts the hardware back button and asks for confirmation, closing the app
 * through a platform service only if the user agrees.
 */
using JalviVo.Services.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views 
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginByPhoneNumberPage : ContentPage
    {
        public LoginByPhoneNumberPage()
        {
            InitializeComponent();
        }

        private async Task HandleApplicationExitAsync()
        {
            bool approval = await DisplayAlert("خروج", "آیا مایل هستید از برنامه خارج شوید؟", "بله", "خیر");

            if (approval)
            {
                // Requires a platform implementation of ICommonServices registered with
                // DependencyService.
                DependencyService.Get<ICommonServices>().CloseApp();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog runs without being awaited, and returning true consumes the back press,
            // so the default navigation never happens, whatever the answer.
            _ = HandleApplicationExitAsync();

            return true;
        }
    }
}
