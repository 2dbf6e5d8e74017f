/*
 * Runs the phone verification page. A four-digit code, typed by the user or read from an SMS on
 * Android, is posted with the phone number and token that arrived through navigation, and the
 * server answers with a username and password. Those credentials then log the user in. Offline,
 * they are checked against a cached Realm user that has a stored token; online, they go through
 * the authentication service, after which the user record is loaded and the sync page opens. A
 * one-second timer counts down two minutes from navigation and, at zero, offers to resend the SMS,
 * which replaces the token, or goes back. IsBusy gates both commands, so a code cannot be
 * submitted twice at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AspNetIdentityAuthenticationService.Enums;
using AspNetIdentityAuthenticationService.Interfaces;
using AspNetIdentityAuthenticationService.Models;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Services.Interfaces;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Property validation comes from the ValidationBase base class, whose HasErrors and
    /// GetAllErrors the submit command checks before posting anything.
    /// </summary>
    public class VerificationCodePageViewModel : ValidationBase
    {
        /// <summary>
        /// Started in OnNavigatedTo with a one-second interval; its Elapsed handler runs off the UI
        /// thread, so the resend dialog is marshalled with Device.BeginInvokeOnMainThread.
        /// </summary>
        private System.Timers.Timer _timer;
        private readonly IAuthenticationService _authenticationService;
        private readonly ISmsRetriever _smsRetriever;
        /// <summary>
        /// Comes from the navigation parameters and is overwritten after a successful resend; it is
        /// posted together with the code.
        /// </summary>
        private string _token;
        private bool _keepMeLoggedIn;
        private string _phoneNumber;
        /// <summary>
        /// Opened once in the constructor with App.RealmConfiguration and used both for the
        /// cached-user lookup and for StartupCleanup.
        /// </summary>
        private readonly Realm _realm;
        /// <summary>
        /// Two minutes, so the timer reaches exactly zero after 120 one-second ticks.
        /// </summary>
        private TimeSpan _remainingTime = TimeSpan.FromMinutes(2);

        public VerificationCodePageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IAuthenticationService authenticationService,
            ISmsRetriever smsRetriever) : base(navigationService, pageDialogService, deviceService)
        {
            _timer = new System.Timers.Timer();
            _authenticationService = authenticationService;
            _smsRetriever = smsRetriever;
            _realm = Realm.GetInstance(App.RealmConfiguration);
        }

        private string _verificationCode;
        /// <summary>
        /// A code shorter than four characters becomes a validation error and is shown in an alert
        /// instead of being posted.
        /// </summary>
        [MinLength(4, ErrorMessage = "کد تایید را کامل وارد کنید")]
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                // Returning on an unchanged value avoids converting it again and submitting it
                // again.
                if (string.Equals(_verificationCode, value)) return;
                // Persian digits are converted before storing, so the length check and the request
                // body both see English digits.
                ConvertToEnglishNumbers(ref value);
                // Auto-submits when the stored code changes to exactly four characters and the
                // command can run, that is, when the view model is not busy. Typing the fourth
                // digit or an SMS fill therefore sends the code without a tap.
                if (SetProperty(ref _verificationCode, value) && _verificationCode.Length == 4 && SendVerificationCodeCommand.CanExecute())
                {
                    SendVerificationCodeCommand.Execute();
                }
                OnPropertyChanged();
            }
        }

        private DelegateCommand _sendVerificationCodeCommand;
        /// <summary>
        /// Created lazily; ObservesCanExecute re-evaluates whenever IsNotBusy changes, so the
        /// command is disabled while a request runs.
        /// </summary>
        public DelegateCommand SendVerificationCodeCommand =>
            _sendVerificationCodeCommand ?? (_sendVerificationCodeCommand = new DelegateCommand
                (ExecuteSendVerificationCodeCommand).ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteSendVerificationCodeCommand()
        {
            // All validation errors are joined into one alert and no request is made.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                return;
            }

            // Set before the first await, so the command is disabled and the auto-submit in the
            // VerificationCode setter is skipped while the request runs.
            IsBusy = true;

            try
            {
                // Posts phone, token and code; a successful response carries the username and
                // password used for the login below.
                var response = await string.Format($"{AppConstants.GetUserPassWithVerificationCodeUri}").PostJsonAsync(new
                {
                    Phone = _phoneNumber,
                    AuthToken = _token,
                    VerificationCode
                }).ReceiveJson<VerificationCodeResponse>();

                // Any status other than success shows the server's display title and stops here,
                // clearing IsBusy first.
                if (response.Status != (int)VerificationCodeRequestStatus.Success)
                {
                    IsBusy = false;
                    await _pageDialogService.DisplayAlertAsync(null, response.StatusDisplayTitle, "تایید");
                    return;
                }

                // Check if username and pass are cached
                var users = _realm.All<User>().ToList();
                // The lookup happens before any cleanup. It decides both whether the offline path
                // is possible and whether the user must be fetched after an online login.
                var userInDatabase = users.FirstOrDefault(u =>
                    u.UserName.Equals(response.Username, StringComparison.InvariantCultureIgnoreCase));

                // The offline path is taken only when there is no internet access, the user is
                // cached, and a token is stored under their Id. Otherwise the code falls through
                // to the online login, which reports failures through its status.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet && userInDatabase != null &&
                    Settings.Tokens.ContainsKey(userInDatabase.Id))
                {
                    // The password is hashed with SHA-256 over its UTF-8 bytes. BitConverter gives
                    // text like "9F-86-…", which after removing dashes and upper-casing becomes 64
                    // hex characters, compared case-insensitively with ClientPassword.
                    var hashByteArray = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(response.Password));
                    var hash = BitConverter.ToString(hashByteArray).Replace("-", "").ToUpper();

                    var cachedUser = users.FirstOrDefault(u =>
                        u.UserName.Equals(response.Username, StringComparison.InvariantCultureIgnoreCase) &&
                        u.ClientPassword.Equals(hash, StringComparison.InvariantCultureIgnoreCase));

                    if (cachedUser != null)
                    {
                        // Credentials are persisted only when the user chose to stay logged in;
                        // the current user id is set either way.
                        if (_keepMeLoggedIn)
                        {
                            Settings.LoginCredentials = new LoginCredentials
                            {
                                Username = response.Username,
                                Password = response.Password,
                                KeepMeLoggedIn = _keepMeLoggedIn,
                                UserId = cachedUser.Id
                            };
                        }

                        Settings.CurrentUserId = cachedUser.Id;

                        // The leading slash makes Prism navigate absolutely, replacing the stack,
                        // so the verification page cannot be returned to.
                        await _navigationService.NavigateAsync("/MainPage/NavigationPage/HomePage");

                        IsBusy = false;
                        return;
                    }

                    IsBusy = false;
                    // A hash mismatch ends with the incorrect-credentials alert, without
                    // contacting the authentication server.
                    _deviceService.BeginInvokeOnMainThread(async () =>
                        await _pageDialogService.DisplayAlertAsync(null, Resources.UserOrPassIsIncorrect,
                            Resources.Ok));

                    return;
                }

                AuthenticationResult result = null;

                // The login is awaited on a background task; result is assigned inside it and read
                // only after the await completes.
                await Task.Run(async () =>
                {
                    result = await _authenticationService.LoginAsync(AppConstants.AuthenticationUri,
                        response.Username, response.Password);
                });

                switch (result.Status)
                {
                    case AuthenticationStatus.Ok:
                        // A cached user is reused as is; otherwise local data is wiped and the
                        // user is fetched from the server.
                        var user = userInDatabase;
                        try
                        {
                            if (user == null)
                            {
                                // Runs before the fetch and deletes every local record, users
                                // included, so data from a previous account does not remain
                                // alongside the new one.
                                await StartupCleanup();
                                // Single quotes are doubled as OData string literals require, e.g.
                                // O'Neil becomes 'O''Neil'; the bearer token comes from the login
                                // just made.
                                var odataResponse = await $"{AppConstants.OdataServiceUri}/User?$filter=(UserName eq '{response.Username?.Replace("'", "''")}')"
                                    .WithOAuthBearerToken(result.Token).GetJsonAsync<OdataResponse<List<User>>>();

                                user = odataResponse.Value.FirstOrDefault();

                                // When no user matches, the error is tracked with the username and
                                // a generic alert is shown; no settings are written, even though
                                // the cleanup has already run.
                                if (user == null)
                                {
                                    Crashes.TrackError(new Exception("Cannot get user with Odata - returned user is null"), new Dictionary<string, string>() { { "Username", response.Username } });
                                    IsBusy = false;
                                    await _pageDialogService.DisplayAlertAsync(null, "خطایی در سیستم رخ داده است", "تایید");
                                    return;
                                }
                            }

                            if (_keepMeLoggedIn)
                            {
                                Settings.LoginCredentials = new LoginCredentials
                                {
                                    Username = response.Username,
                                    Password = response.Password,
                                    KeepMeLoggedIn = _keepMeLoggedIn,
                                    UserId = user.Id
                                };
                            }
                        }
                        catch (FlurlHttpException ex)
                        {
                            IsBusy = false;
                            // A completed call means the server responded, so the request and
                            // response bodies are sent to Crashes; a call that never completed
                            // gets the cannot-access-server alert instead.
                            if (ex.Call.Completed)
                            {
                                string serverResponse = null;
                                if (ex.Call.Response?.Content != null)
                                {
                                    serverResponse = await ex.Call.Response?.Content?.ReadAsStringAsync();
                                }

                                var bodyStr = ex.Call.RequestBody;
                                Crashes.TrackError(ex, new Dictionary<string, string>
                                {
                                    {"UserName", response.Username},
                                    {"KeepMe", _keepMeLoggedIn.ToString()},
                                    {"ServerResponseBody", serverResponse ?? "Server Response Body is Null"},
                                    {"RequestBody", bodyStr ?? "Request Body is Null"},
                                });
                                await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                                return;
                            }

                            await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer,
                                Resources.Ok);
                            return;
                        }
                        catch (Exception e)
                        {
                            IsBusy = false;
                            Crashes.TrackError(e, new Dictionary<string, string>()
                                {{"PhoneNumber", _phoneNumber}});
                            await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                            return;
                        }

                        // The id and token are stored only once a user is resolved; SyncPage then
                        // opens modally with the startup sync configuration.
                        Settings.CurrentUserId = user.Id;
                        Settings.CurrentUserToken = result.Token;

                        var parameters = new NavigationParameters
                        {
                            {"syncConfig", SyncConfigurations.StartupSyncConfig}
                        };

                        await _navigationService.NavigateAsync("SyncPage", parameters, useModalNavigation: true,
                            animated: true);
                        break;
                    case AuthenticationStatus.CannotAccessServer:
                        IsBusy = false;
                        await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer, Resources.Ok);
                        break;
                    case AuthenticationStatus.UserOrPassIsIncorrect:
                        IsBusy = false;
                        await _pageDialogService.DisplayAlertAsync(null, Resources.UserOrPassIsIncorrect, Resources.Ok);
                        break;
                    case AuthenticationStatus.UnkownIssue:
                        IsBusy = false;
                        await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                        break;
                    // Any status outside the four handled ones throws.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (FlurlHttpException ex)
            {
                // Handles HTTP failures of the verification post. A 400 whose body contains
                // "Verification" gets the wrong-code alert, other responses get the server-error
                // alert, and calls with no response get the connection alert.
                if (ex.Call.Completed)
                {
                    if (ex.Call.HttpStatus == System.Net.HttpStatusCode.BadRequest &&
                        (await ex.Call.Response.Content.ReadAsStringAsync()).Contains("Verification"))
                    {
                        await _pageDialogService.DisplayAlertAsync(null, "کد صحیح نیست", "تایید");
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید",
                            "تایید");
                    }
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید",
                        "تایید");
                }
            }

            // Reached after the switch and after the outer catch, so the user can retry; the early
            // returns clear IsBusy themselves.
            IsBusy = false;
        }

        /// <summary>
        /// A single write transaction removes every object of these types from the Realm.
        /// </summary>
        private async Task StartupCleanup()
        {
            await _realm.WriteAsync(realm =>
            {
                realm.RemoveAll<BloodGlucose>();
                realm.RemoveAll<BloodPressure>();
                realm.RemoveAll<MigrainePreAttackCondition>();
                realm.RemoveAll<MigraineAttack>();
                realm.RemoveAll<Weight>();
                realm.RemoveAll<UserMedicalDevice>();
                realm.RemoveAll<MedicalDevice>();
                realm.RemoveAll<MedicalDeviceType>();
                realm.RemoveAll<UserProfile>();
                realm.RemoveAll<User>();
            });
        }

        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set
            {
                // Equal values are ignored; the bound countdown only updates on real changes.
                if (_remainingTime.Equals(value)) return;
                SetProperty(ref _remainingTime, value);
                OnPropertyChanged();
            }
        }

        private DelegateCommand _returnCommand;

        public DelegateCommand ReturnCommand =>
            _returnCommand ?? (_returnCommand =
                new DelegateCommand(ExecuteReturnCommand).ObservesCanExecute(() => IsNotBusy));

        /// <summary>
        /// Available only when not busy, because of the ObservesCanExecute on IsNotBusy.
        /// </summary>
        private async void ExecuteReturnCommand()
        {
            await _navigationService.GoBackAsync();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // On Android, listening for the OTP SMS starts here and is restarted whenever the
            // retriever times out.
            if (_deviceService.RuntimePlatform == RuntimePlatform.Android) _smsRetriever.ListenForOtpCode();

            // The parameters must be strings. KeepMeLoggedIn goes through bool.Parse, so only
            // "True" or "False" in any letter case is accepted, and other text throws
            // FormatException.
            _token = (string) parameters["Token"];
            _keepMeLoggedIn = bool.Parse((string) parameters["KeepMeLoggedIn"]);
            _phoneNumber = (string) parameters["PhoneNumber"];

            // Attached here and detached in OnNavigatedFrom, so the handler is added once per
            // visit and no ticks fire after leaving.
            _timer.Elapsed += OnTimeElapsed;
            _timer.Interval = 1000;
            _timer.Enabled = true;

            // Each subscription is paired with an Unsubscribe in OnNavigatedFrom.
            this.Subscribe<string>(Events.SmsRecieved, SmsReceived);
            this.Subscribe<string>(Events.SmsRetrieverTimedOut, SmsRetrieverTimedOut);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            this.Unsubscribe(Events.SmsRecieved);
            this.Unsubscribe(Events.SmsRetrieverTimedOut);

            _timer.Elapsed -= OnTimeElapsed;
            _timer.Stop();
            _timer.Enabled = false;
        }

        private void SmsRetrieverTimedOut(string param)
        {
            if (_deviceService.RuntimePlatform == RuntimePlatform.Android) _smsRetriever.ListenForOtpCode();
        }

        private void SmsReceived(string code)
        {
            // Only four characters that parse as an int are accepted; assigning through the
            // property converts the value and may auto-submit it.
            if (code.Length == 4 && int.TryParse(code, out _))
            {
                VerificationCode = code;
            }
        }

        private void OnTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Because the countdown starts at whole minutes and drops one second per tick, it hits
            // TimeSpan.Zero exactly, after 120 ticks.
            RemainingTime -= TimeSpan.FromSeconds(1);

            if (RemainingTime == TimeSpan.Zero)
            {
                // Stopping before the dialog keeps the countdown from going negative and the
                // prompt from repeating each second.
                _timer.Stop();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Yes requests a new SMS; no navigates back.
                    if (await _pageDialogService.DisplayAlertAsync(null,
                        "آیا مایل هستید با همین شماره یک پیام دیگر برای شما ارسال شود؟", "بله", "خیر"))
                    {
                        try
                        {
                            // Posts the phone number, or an empty string when none was passed.
                            var response = await $"{AppConstants.VerifyPhoneNumberUri}".PostJsonAsync(
                                    new
                                    {
                                        Phone = _phoneNumber ?? ""
                                    })
                                .ReceiveJson<VerifyPhoneNumberResponse>();

                            if (response.Status == VerifyPhoneNumberResult.Successful)
                            {
                                // The new token replaces the old one for the next verification
                                // post; the countdown is reset to two minutes and restarted.
                                _token = response.Token;
                                RemainingTime = TimeSpan.FromMinutes(2);
                                _timer.Start();
                                return;
                            }
                            else
                            {
                                // On a failure status, the title is shown and the timer stays
                                // stopped at zero.
                                await _pageDialogService.DisplayAlertAsync(null, response.StatusDisplayTitle ?? "",
                                    "تایید");
                            }
                        }
                        catch (FlurlHttpException exception)
                        {
                            if (exception.Call.Completed)
                            {
                                await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور",
                                    "لطفا دوباره تلاش کنید", "تایید");
                            }
                            else
                            {
                                await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور",
                                    "لطفا دوباره تلاش کنید", "تایید");
                            }
                        }

                        // Every resend outcome keeps the page open; only answering no leads back.
                        return;
                    }

                    await _navigationService.GoBackAsync();
                });
            }
        }
    }
}
