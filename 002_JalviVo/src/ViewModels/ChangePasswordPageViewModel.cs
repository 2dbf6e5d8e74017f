/*
 * Changes the signed-in user's password on the server. Each property setter runs DataAnnotations
 * validation through ValidationBase before storing its value, and the change command checks the
 * recorded errors before sending anything. The request runs through a retry policy looked up by
 * key from the registry. HTTP failures that escape it become a connection alert, a logout on 401,
 * or an error report that shows the server's message. On success the user data is synced and the
 * page goes back.
 */
namespace JalviVo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using Flurl.Http;
    using Flurl.Http.Content;
    using Helpers;
    using Prism.Commands;
    using Prism.Common;
    using Prism.Mvvm;
    using Prism.Navigation;
    using Prism.Services;
    using Microsoft.AppCenter.Crashes;
    using Models.DTO;
    using Polly;
    using Polly.Registry;
    using Services;
    using Strings;

    public class ChangePasswordPageViewModel : ValidationBase
    {
        private readonly SyncService _syncService;
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;

        private string _currentPassword;
        private string _newPassword;
        private string _confirmNewPassword;

        public ChangePasswordPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService
            , SyncService syncService, IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _syncService = syncService;
            _policyRegistry = policyRegistry;
        }

        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "CurrentPasswordCannotBeEmpty")]
        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                // Identical values return early, so validation and change notification run only
                // when the text actually changes.
                if (string.Equals(_currentPassword, value, StringComparison.Ordinal))
                    return;
                ValidateProperty(value);
                SetProperty(ref _currentPassword, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// RegularExpressionAttribute requires the whole value to match, so NewPassword needs at
        /// least three word characters: "abc" and "a_1" pass, while "ab" and "ab c" fail. A null or
        /// empty value passes this check and is left to Required.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = "PasswordCannotBeEmpty")]
        [RegularExpression(@"\w{3,}", ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = "PasswordMustBeMoreThan3Chars")]
        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                    return;
                ValidateProperty(value);
                SetProperty(ref _newPassword, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compare checks this value against NewPassword when this property is validated, so the
        /// change command checks it again for edits to NewPassword made after it.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "ConfirmPasswordCannotBeEmpty")]
        [Compare(nameof(NewPassword), ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = "ConfirmPasswordMustMatchPassword")]
        public string ConfirmNewPassword
        {
            get => _confirmNewPassword;
            set
            {
                if (string.Equals(_confirmNewPassword, value, StringComparison.Ordinal))
                    return;
                ValidateProperty(value);
                SetProperty(ref _confirmNewPassword, value);
                OnPropertyChanged();
            }
        }



        #region Cancel
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Both commands are created lazily on first access and are disabled while IsBusy is true.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand).ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteCancelCommand()
        {
            await _navigationService.GoBackAsync();
        }
        #endregion

        #region ChangePassword

        private DelegateCommand _chanagePasswordCommand;

        public DelegateCommand ChangePasswordCommand =>
            _chanagePasswordCommand ?? (_chanagePasswordCommand = new DelegateCommand(ExecuteChangePasswordCommand).ObservesCanExecute(() => IsNotBusy));

        /// <summary>
        /// IsBusy is set first so the command cannot start twice; each return below clears it
        /// again.
        /// </summary>
        private async void ExecuteChangePasswordCommand()
        {
            IsBusy = true;

            ValidateProperty(ConfirmNewPassword, nameof(ConfirmNewPassword));
            // HasErrors reflects the errors recorded by earlier ValidateProperty calls; when any
            // exist they are combined into one alert and nothing is sent.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                IsBusy = false;
                return;
            }

            // UserId comes from the stored settings rather than from user input.
            var changePasswordDto = new ChangePasswordDto()
            {
                CurrentPassword = CurrentPassword,
                NewPassword = NewPassword,
                UserId = Settings.CurrentUserId
            };

            // The registry entry under ApiCallPolicyKey must be an IAsyncPolicy; the call is
            // wrapped in a lambda so the policy can invoke ChangePasswordAsync again on each
            // attempt.
            var retryPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
            try
            {
                await retryPolicy.ExecuteAsync(() => ChangePasswordAsync(changePasswordDto));
            }
            catch (FlurlHttpException flurlHttpException)
            {
                // A call that never completed received no response, so a connection-error alert is
                // shown instead of reading a body.
                if (!flurlHttpException.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور", "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                }
                else
                {
                    // A 401 ends the session through the app's logout; any other status is
                    // reported with its response body, and that body is shown to the user as the
                    // message.
                    if (flurlHttpException.Call.HttpStatus == System.Net.HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        //AppCenter backup
                        Crashes.TrackError(flurlHttpException, new Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"ResponseBody", await flurlHttpException.Call.Response.Content.ReadAsStringAsync()},
                            {"Time", DateTimeOffset.Now.ToString()},
                        });

                        await _pageDialogService.DisplayAlertAsync(null, await flurlHttpException.Call.Response.Content.ReadAsStringAsync(), "تایید");
                    }
                }


                // After any HTTP failure the method stops here, so neither the sync nor the back
                // navigation happens.
                IsBusy = false;
                return;
            }

            // Sync User data
            await _syncService.SyncWithServerAsync(SyncConfigurations.AfterEditUserConfig);

            IsBusy = false;

            // Going back happens only after the sync has finished.
            await _navigationService.GoBackAsync();
        }


        /// <summary>
        /// Posts the DTO as JSON with the current bearer token; Flurl throws FlurlHttpException for
        /// a non-success status, which the caller's catch handles.
        /// </summary>
        private static async Task ChangePasswordAsync(ChangePasswordDto changePasswordDto)
        {
            await $"{AppConstants.ChangePasswordUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PostJsonAsync(changePasswordDto);
        }
        #endregion
    }
}
