/*
 * Backs the contact page with three commands: dialing a number passed in as the command parameter,
 * opening the mail composer for support, and opening TicketPage modally.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class ContactusPageViewModel : ViewModelBase
    {

        public ContactusPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService) :
            base(navigationService, pageDialogService, deviceService)
        {

        }

        DelegateCommand<string> _callCommand;

        public DelegateCommand<string> CallCommand =>
            _callCommand ?? (_callCommand = new DelegateCommand<string>(ExecuteCallCommand));

        void ExecuteCallCommand(string phoneNumber)
        {
            // The number is handed to the dialer exactly as the view passes it, so formatting is
            // the caller's concern.
            PhoneDialer.Open(phoneNumber);
        }

        DelegateCommand _composeEmailCommand;
        public DelegateCommand ComposeEmailCommand =>
            _composeEmailCommand ?? (_composeEmailCommand = new DelegateCommand(ExecuteComposeEmailCommand));

        async void ExecuteComposeEmailCommand()
        {
            // Opens the device mail composer with a fixed subject, empty body and the support
            // address as the only recipient; a device without a mail app says so.
            try
            {
                await Xamarin.Essentials.Email.ComposeAsync("پشتیبانی امروز حالت چطوره؟", string.Empty, "support@helpdesk.example");
            }
            catch (FeatureNotSupportedException)
            {
                // The alert has a null title, so only the message and the confirm button appear.
                await _pageDialogService.DisplayAlertAsync(null, "برنامه ای برای ارسال ایمیل روی دستگاه شما نصب نیست", "تایید");
            }
        }

        DelegateCommand _navigateToTicketPageCommand;
        public DelegateCommand NavigateToTicketPageCommand =>
            _navigateToTicketPageCommand ?? (_navigateToTicketPageCommand = new DelegateCommand(ExecuteNavigateToTicketPageCommand));

        async void ExecuteNavigateToTicketPageCommand()
        {
            // Modal navigation shows TicketPage over the contact page instead of pushing it onto
            // the current stack.
            await _navigationService.NavigateAsync("TicketPage", useModalNavigation: true);
        }
    }
}
