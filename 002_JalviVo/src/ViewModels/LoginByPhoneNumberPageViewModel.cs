/*
 * Handles sign-in from a phone-number page. The login command checks validation errors, posts the
 * phone number to the verification endpoint, and on success opens VerificationCodePage with the
 * returned token, the keep-me-logged-in flag and the number. A second command resets navigation to
 * the username/password page. LoginAsync does username/password sign-in. Offline, with a stored
 * user and token, it checks a SHA-256 password hash in Realm. Otherwise it authenticates through
 * IAuthenticationService, fetches the user over OData when it is not stored locally, saves the
 * settings and opens SyncPage. IsBusy guards every path and, through ObservesCanExecute, disables
 * the commands while work is in progress.
 */
using AspNetIdentityAuthenticationService.Interfaces;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Security.Cryptography;
using Xamarin.Essentials;
using JalviVo.Strings;

namespace JalviVo.ViewModels
{
    public class LoginByPhoneNumberPageViewModel : ValidationBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger _logger;
        private readonly Realm _realm;

        public LoginByPhoneNumberPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IAuthenticationService authenticationService,
            ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _authenticationService = authenticationService;
            _logger = logger;
            // One Realm instance is opened with the app-wide configuration. LoginAsync reads users
            // from it and StartupCleanup deletes data through it.
            _realm = Realm.GetInstance(App.RealmConfiguration);
        }

        /// <summary>
        /// Starts as true, so credentials are saved unless the user turns the option off.
        /// </summary>
        private bool _keepMeLoggedIn = true;
        public bool KeepMeLoggedIn
        {
            get => _keepMeLoggedIn;
            set
            {
                // Returns early when the value is unchanged, so no change notification fires.
                if (_keepMeLoggedIn == value) return;
                SetProperty(ref _keepMeLoggedIn, value);
                OnPropertyChanged();
            }
        }


        private string _phoneNumber;

        /// <summary>
        /// ValidateProperty checks this in the setter. Any failure makes HasErrors true, which
        /// stops ExecuteLoginCommand before the request.
        /// </summary>
        [MinLength(10, ErrorMessage = "شماره تلفن همراه را کامل وارد کنید")]
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // The raw incoming value is compared before conversion. Input that differs only in
                // its digit characters therefore still goes through conversion and validation.
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The value is rewritten in place before validation, so both the MinLength check
                // and the stored field see the converted text.
                ConvertToEnglishNumbers(ref value);
                ValidateProperty(value);
                SetProperty(ref _phoneNumber, value);
                OnPropertyChanged();
            }
        }

        private DelegateCommand _loginCommand;
        /// <summary>
        /// The command is created on first access. ObservesCanExecute ties it to IsNotBusy, so it
        /// is disabled while a request runs and cannot be fired twice.
        /// </summary>
        public DelegateCommand LoginCommand => _loginCommand ??
            (_loginCommand = new DelegateCommand(async () =>
            {
                await ExecuteLoginCommand();
            }).ObservesCanExecute(() => IsNotBusy));

        private async Task ExecuteLoginCommand()
        {
            // All recorded validation messages are joined into one alert and no request is sent.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Resources.Ok);
                return;
            }

            IsBusy = true;
            try
            {
                // Sends a JSON body whose only property is PhoneNumber. ReceiveJson deserializes
                // the reply into VerifyPhoneNumberResponse. An HTTP error status surfaces as a
                // FlurlHttpException, which the catch below handles.
                var result = await $"{AppConstants.VerifyPhoneNumberUri}"
                                                .PostJsonAsync(new
                                                {
                                                    PhoneNumber
                                                })
                                                .ReceiveJson<VerifyPhoneNumberResponse>();

                if (result.Status == VerifyPhoneNumberResult.Successful)
                {
                    var token = result.Token;
                    // The token, flag and number are placed into the query string as they are. The
                    // flag becomes True or False, and the verification page reads these values.
                    await _navigationService.NavigateAsync($"VerificationCodePage?Token={token}&KeepMeLoggedIn={KeepMeLoggedIn}&PhoneNumber={PhoneNumber}");
                }
                else
                {
                    // Any non-successful status shows the server's display title, or an empty
                    // message when the title is null.
                    await _pageDialogService.DisplayAlertAsync(null, result.StatusDisplayTitle??"", "تایید");
                }
            }
            catch (FlurlHttpException httpException)
            {
                // Completed means the server answered with an error status. Otherwise no response
                // arrived at all. The two cases get different alert titles.
                if (httpException.Call.Completed)
                {

                    await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
                }
            }
            // Runs after both the success path and a caught HTTP failure, which re-enables the
            // commands.
            IsBusy = false;
        }

        private DelegateCommand _loginByUsernameAndPasswordCommand;
        public DelegateCommand LoginByUsernameAndPasswordCommand => _loginByUsernameAndPasswordCommand ??
                                                                   (_loginByUsernameAndPasswordCommand =
                                                                       new DelegateCommand(async () =>
                                                                       {
                                                                           await ExecuteLoginByUsernameAndPasswordCommand();
                                                                       }).ObservesCanExecute(() => IsNotBusy));

        private async Task ExecuteLoginByUsernameAndPasswordCommand()
        {
            // The leading slash makes this an absolute navigation, so LoginPage replaces the
            // current navigation stack.
            await _navigationService.NavigateAsync("/LoginPage");
        }

        /// <summary>
        /// Signs in with a username and password, choosing between an offline check against Realm
        /// and an online check through the authentication service. The outcome is a navigation to
        /// HomePage, a navigation to SyncPage, or an alert. Every exit resets IsBusy.
        /// </summary>
        private async Task LoginAsync(string userName, string password, bool keepMeLoggedIn)
        {
            IsBusy = true;


            // All stored users are materialized once. Both the lookup below and the offline
            // password match filter this list in memory.
            var realmUsers = _realm.All<User>().ToList();
            var userInDatabase = realmUsers.FirstOrDefault(u =>
                u.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase));


            // if the user has a saved token, and the user exists in the database; get the result locally
            if (Connectivity.NetworkAccess != NetworkAccess.Internet &&
                userInDatabase != null &&
                Helpers.Settings.Tokens.ContainsKey(userInDatabase.Id))
            {
                // The offline check hashes the UTF-8 password with SHA-256 and renders it as
                // uppercase hex without dashes. For example, bytes AB and 01 become "AB-01" and
                // then "AB01". It is then compared case-insensitively with ClientPassword.
                var passwordHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
                var hash = BitConverter.ToString(passwordHash).Replace("-", "").ToUpper();

                var localUser = realmUsers.FirstOrDefault(u => u.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase) &&
                                                               u.ClientPassword.Equals(hash, StringComparison.InvariantCultureIgnoreCase));

                // On a match, the credentials are stored only when requested and the current user
                // id is set. HomePage then opens as a new root, with a parameter saying it came
                // from the login page.
                if (localUser != null)
                {
                    if (keepMeLoggedIn)
                    {
                        Helpers.Settings.LoginCredentials = new LoginCredentials
                        {
                            Username = userName,
                            Password = password,
                            KeepMeLoggedIn = true,
                            UserId = localUser.Id
                        };
                    }
                    Helpers.Settings.CurrentUserId = localUser.Id;

                    await _navigationService.NavigateAsync("/MainPage/NavigationPage/HomePage?NavigateFromLoginPage=True");
                    IsBusy = false;
                    return;
                }


                IsBusy = false;
                // The alert is dispatched to the main thread and not awaited, so the method
                // returns right away. IsBusy was reset before the dispatch.
                _deviceService.BeginInvokeOnMainThread(async () =>
                    await _pageDialogService.DisplayAlertAsync(null, Resources.UserOrPassIsIncorrect, Resources.Ok));
                return;
            }


            AspNetIdentityAuthenticationService.Models.AuthenticationResult result = null;

            // The authentication call runs on a thread-pool task. The result is captured in the
            // local variable, and the await ensures it is assigned before the switch reads it.
            await Task.Run(async () =>
            {
                result = await _authenticationService.LoginAsync(Helpers.AppConstants.AuthenticationUri, userName, password);
            });



            // Each known status is handled. Any other value throws ArgumentOutOfRangeException.
            switch (result.Status)
            {
                case AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.Ok:

                    var user = userInDatabase;
                    try
                    {
                        // A user missing from Realm means a different account is signing in. All
                        // local data is deleted before this user's record is fetched, so the
                        // previous user's records are not kept.
                        if (user == null)
                        {
                            await StartupCleanup();

                            // Single quotes in the username are doubled for the OData string
                            // literal, so O'Neil becomes 'O''Neil'. The request carries the
                            // freshly issued token as a bearer token.
                            var odataResponse =
                                 await $"{AppConstants.OdataServiceUri}/User?$filter=(UserName eq '{userName?.Replace("'", "''")}')"
                                     .WithOAuthBearerToken(result.Token).GetJsonAsync<OdataResponse<List<User>>>();

                            // When the server returns no matching user, an error with the username
                            // is tracked, an alert is shown and sign-in stops without setting the
                            // current user.
                            user = odataResponse.Value.FirstOrDefault();
                            if (user == null)
                            {
                                Crashes.TrackError(new Exception("Cannot get user with Odata - returned user is null"), new Dictionary<string, string> { { "Username", userName } });
                                IsBusy = false;
                                await _pageDialogService.DisplayAlertAsync(null, "خطایی در سیستم رخ داده است", "تایید");
                                return;
                            }

                        }

                        if (KeepMeLoggedIn)
                        {
                            Helpers.Settings.LoginCredentials = new LoginCredentials
                            {
                                Username = userName,
                                Password = password,
                                KeepMeLoggedIn = KeepMeLoggedIn,
                                UserId = user.Id
                            };
                        }
                    }
                    catch (FlurlHttpException httpException)
                    {
                        IsBusy = false;

                        // Only when the server actually replied are the response body and the
                        // request body collected and attached to the crash report. A call that
                        // never completed only shows the cannot-access-server alert.
                        if (httpException.Call.Completed)
                        {
                            // The response content is read only when it exists. Otherwise the
                            // report records a placeholder text.
                            var sreverResponseBody = httpException.Call.Response?.Content is null
                                ? null
                                : await httpException.Call.Response?.Content?.ReadAsStringAsync();
                            var requestBody = httpException.Call.RequestBody;
                            Crashes.TrackError(httpException,
                                new Dictionary<string, string>
                                {
                                    { "UserName" , userName},
                                    { "KeepMe" , KeepMeLoggedIn.ToString() },
                                    { "ServerResponseBody", sreverResponseBody ?? "Server Response Body is Null"},
                                    {"RequestBody", requestBody ?? "Request Body is Null"}
                                });
                            await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                        }
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer,
                                Resources.Ok);
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is tracked with the username and the flag, and then a
                        // generic alert is shown.
                        IsBusy = false;
                        Crashes.TrackError(e, new Dictionary<string, string> { { "Username", userName },
                            { "KeepMe", keepMeLoggedIn.ToString() } });
                        await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                        return;
                    }

                    // The current user id and token are set only after the user has been resolved.
                    // SyncPage then opens modally with the startup sync configuration.
                    Helpers.Settings.CurrentUserId = user.Id;
                    Helpers.Settings.CurrentUserToken = result.Token;

                    var syncNavigationParameters = new NavigationParameters
                    {
                        { "syncConfig", SyncConfigurations.StartupSyncConfig }
                    };
                    await _navigationService.NavigateAsync("SyncPage", syncNavigationParameters, useModalNavigation: true, animated: true);
                    break;
                // The non-success statuses each reset IsBusy and show the matching resource
                // message.
                case AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.CannotAccessServer:
                    IsBusy = false;
                    await _pageDialogService.DisplayAlertAsync(null, Resources.CannotAccessServer, Resources.Ok);
                    break;
                case AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.UserOrPassIsIncorrect:
                    IsBusy = false;
                    await _pageDialogService.DisplayAlertAsync(null, Resources.UserOrPassIsIncorrect, Resources.Ok);
                    break;
                case AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.UnkownIssue:
                    IsBusy = false;
                    await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();

            }

            IsBusy = false;
        }

        /// <summary>
        /// Deletes every stored object of each listed type, including User, inside one write
        /// transaction. A later lookup therefore finds no local user until data is synced again.
        /// </summary>
        private async Task StartupCleanup()
        {
            await _realm.WriteAsync((realm) =>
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
    }
}
