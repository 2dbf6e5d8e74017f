/*
 * Validates an e-mail address and posts it to the server's password reset endpoint. Errors already
 * recorded by the setter block the request and are shown together. On failure it shows the
 * server's reply, or a fixed message when nothing came back. On success it shows a confirmation
 * and returns to the previous page.
 */
namespace JalviVo.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Flurl.Http;
    using Helpers;
    using Models.DTO;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using Strings;

    /// <summary>
    /// Asks the server to send a password reset to the account's e-mail address.
    /// </summary>
    public class ResetPasswordPageViewModel : ValidationBase
    {
        private string _email;

        public ResetPasswordPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            ResetPasswordCommand = new DelegateCommand(ExecuteResetPasswordCommand).ObservesCanExecute(() => IsNotBusy);
            // Not tied to IsNotBusy, so cancel stays available during a request.
            CancelCommand = new DelegateCommand(async () => await _navigationService.GoBackAsync());
        }

        public DelegateCommand ResetPasswordCommand { get; }

        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Required rejects null and empty values; EmailAddress then checks the form of a non-empty
        /// value.
        /// </summary>
        [Required(ErrorMessage = "آدرس ایمیل را وارد کنید")]
        [EmailAddress(ErrorMessage = "آدرس ایمیل صحیح نیست")]
        public string Email
        {
            get => _email;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _email, value);
            }
        }

        private async void ExecuteResetPasswordCommand()
        {
            // Only errors recorded by the Email setter count here.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                return;
            }

            IsBusy = true;
            try
            {
                // Sent without a bearer token.
                await $"{AppConstants.ResetPasswordUri}".PostJsonAsync(new ResetPasswordDto { Email = Email });
            }
            catch (FlurlHttpException exception)
            {
                IsBusy = false;
                // Completed means the server answered, so its body is shown; otherwise there is no
                // response to read.
                await _pageDialogService.DisplayAlertAsync(null, exception.Call.Completed
                    ? await exception.Call.Response.Content.ReadAsStringAsync()
                    : Resources.CannotAccessServer, Resources.Ok);
                return;
            }

            IsBusy = false;
            await _pageDialogService.DisplayAlertAsync(null, "راهنمای بازیابی رمز عبور به ایمیل شما فرستاده شد", Resources.Ok);
            await _navigationService.GoBackAsync();
        }
    }
}
