/*
 * Acts purely as a redirect. As soon as it is navigated to, it navigates to the phone-number login
 * page using an absolute URI, which resets the navigation stack.
 */
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class SplashScreenPageViewModel : ViewModelBase
    {
        public SplashScreenPageViewModel(INavigationService navigationService,
                                         IPageDialogService pageDialogService,
                                         IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await _navigationService.NavigateAsync("/LoginByPhoneNumberPage");
        }
    }
}
