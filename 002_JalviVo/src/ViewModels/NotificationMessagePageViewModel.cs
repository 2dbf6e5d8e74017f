/*
 * Backs a simple message page. On a fresh navigation it reads "Message" and "Title" from the
 * navigation parameters, and the close command navigates back. Any other navigation mode leaves
 * the text as it was, so coming back to the page does not clear or replace what it first showed.
 */
using System;

using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class NotificationMessagePageViewModel : ViewModelBase
    {
        private string _message;

        private DelegateCommand _closeCommand;

        public NotificationMessagePageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(
                navigationService,
                pageDialogService,
                deviceService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var navigationMode = parameters.GetNavigationMode();
            // Any mode other than New returns early, so the page keeps the text it got on its
            // first arrival.
            if (navigationMode != NavigationMode.New)
            {
                return;
            }

            // Missing keys fall back to empty strings rather than null. For example, passing only
            // "Title" shows that title with an empty message.
            Message = parameters.TryGetValue("Message", out string newMessage) ? newMessage : string.Empty;
            Title = parameters.TryGetValue("Title", out string newTitle) ? newTitle : string.Empty;
        }

        public string Message
        {
            get => _message;
            set
            {
                // Ordinal comparison skips the update and notification when the text is
                // character-for-character the same.
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _message, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built lazily on first access, then the same instance is returned to every binding.
        /// </summary>
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteCloseCommand));

        private async void ExecuteCloseCommand()
        {
            await _navigationService.GoBackAsync();
        }
    }
}
