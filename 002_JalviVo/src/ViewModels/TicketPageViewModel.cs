/*
 * Collects a support ticket's title and comments in a popup and posts it to the ticket endpoint.
 * Data-annotation attributes on both properties are checked as values are set, and submitting
 * shows every collected error instead of sending while any remain. A valid form becomes a
 * TicketDto for the current user, posted through the registry's API policy. Success closes the
 * popup, while any failure keeps it open with the entered text. Cancel just goes back.
 */
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models.DTO;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Polly;
using Polly.Registry;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Threading.Tasks;

namespace JalviVo.ViewModels
{
    public class TicketPageViewModel : ValidationBase
    {
        /// <summary>
        /// The registry is kept and the API policy is looked up on each submit rather than once in
        /// the constructor.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;

        private string _title;
        private string _comments;

        public TicketPageViewModel(INavigationService navigationService,
                                   IPageDialogService pageDialogService,
                                   IDeviceService deviceService,
                                   IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _policyRegistry = policyRegistry;

            SubmitTicketCommand = new DelegateCommand(SubmitFormAsync);
            CancelCommand = new DelegateCommand(ClosePopupAsync);
        }

        private async void SubmitFormAsync()
        {
            IsBusy = true;

            // Errors are set on arrival and in the property setters, so a field never edited is
            // checked too.
            if (HasErrors)
            {
                // All validation messages are joined into one alert body by ConcatAllInOne, with
                // no alert title.
                await _pageDialogService.DisplayAlertAsync(
                    null,
                    GetAllErrors().ConcatAllInOne(),
                    Resources.Ok);

                IsBusy = false;

                return;
            }

            // The current user is both creator and owner. IsDeleted false and Version 0 describe a
            // brand-new record, and CreatedTime is the device's local clock.
            var ticketDto = new TicketDto
            {
                CreatedById = Settings.CurrentUserId,
                UserId = Settings.CurrentUserId,
                Title = Title,
                Description = Comments,
                IsDeleted = false,
                Version = 0,
                CreatedTime = DateTime.Now
            };
            var acyncPollicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                await acyncPollicy.ExecuteAsync(() =>
                    SendTicketAsync(ticketDto));
            }
            catch (FlurlHttpException flurlHttpException)
            {
                // No response arrived, so only a connection alert is shown and nothing is
                // reported.
                if (!flurlHttpException.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(
                       "خطا در برقراری ارتباط با سرور",
                       "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                       Resources.Ok);
                }
                else
                {
                    if (flurlHttpException.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        // Besides the user id, the report carries the raw response and request
                        // bodies and a local timestamp, so the server's rejection can be inspected
                        // later.
                        Crashes.TrackError(flurlHttpException, new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId},
                            {"ResponseBody" , await flurlHttpException.Call.Response.Content.ReadAsStringAsync() },
                            {"RequestBody",flurlHttpException.Call.RequestBody },
                            {"Time",DateTimeOffset.Now.ToString() }
                        });
                        // The response body is read a second time and shown to the user as the
                        // alert message text itself.
                        await _pageDialogService.DisplayAlertAsync(null, await flurlHttpException.Call.Response.Content.ReadAsStringAsync(), "تایید");
                    }
                }

                // On any failure the popup stays open with the entered values, so the user can
                // edit them or submit again.
                IsBusy = false;

                return;
            }

            IsBusy = false;

            // Reached only after the post succeeds, when the popup is closed by navigating back.
            ClosePopupAsync();
        }

        private static async Task SendTicketAsync(TicketDto ticketDto)
        {
            await $"{AppConstants.TicketUri}"
            .WithOAuthBearerToken(Settings.CurrentUserToken)
            .PostJsonAsync(ticketDto);
        }

        private async void ClosePopupAsync()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Required rejects null, empty and whitespace-only strings. MinLength(1) adds a length
        /// check, and both report the same resource message.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "TitleCannotBeEmpty")]
        [MinLength(1, ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "TitleCannotBeEmpty")]
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) { return; }
                // The incoming value is validated before it is stored. An invalid value is still
                // stored and shown, and its recorded error is what blocks submit.
                ValidateProperty(value);
                SetProperty(ref _title, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A comment needs at least four characters: "abc" fails MinLength(4) and "abcd" passes.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "CommentsMustBeMoreThan4Chars")]
        [MinLength(4, ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "CommentsMustBeMoreThan4Chars")]
        public string Comments
        {
            get => _comments;
            set
            {
                if (_comments == value) { return; }
                ValidateProperty(value);
                SetProperty(ref _comments, value);
                OnPropertyChanged();
            }
        }

        public DelegateCommand SubmitTicketCommand { get; }
        public DelegateCommand CancelCommand { get; }
    }
}
