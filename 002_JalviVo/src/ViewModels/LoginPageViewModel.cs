/*
 * Handles username and password sign-in and links to registration, password reset and phone-number
 * login. All four commands are built in the constructor and are disabled while IsBusy is set.
 * LoginAsync first checks the validation attributes on UserName and Password. Offline, with a
 * stored user and token, it compares a SHA-256 hash of the password against Realm. Otherwise it
 * authenticates through IAuthenticationService, fetching the user over OData and wiping local data
 * when the user is not stored. Successful online sign-in saves the current user and token and then
 * opens SyncPage modally.
 */
using AspNetIdentityAuthenticationService.Interfaces;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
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
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;
using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class LoginPageViewModel : ValidationBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger _logger;
        /// <summary>
        /// The Realm instance is opened during field initialization with the app-wide
        /// configuration. LoginAsync and StartupCleanup share it.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        public LoginPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IAuthenticationService authenticationService,
            ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _authenticationService = authenticationService;
            _logger = logger;
            // Each command observes IsNotBusy, so none can start while another operation holds
            // IsBusy.
            RegisterUserCommand = new DelegateCommand(RegisterUserAsync).ObservesCanExecute(() => IsNotBusy);
            LoginCommand = new DelegateCommand(async () => await LoginAsync()).ObservesCanExecute(() => IsNotBusy);
            ResetPasswordCommand = new DelegateCommand(ResetPassword).ObservesCanExecute(() => IsNotBusy);

            LoginByPhoneNumberCommand = new DelegateCommand(ExecuteLoginByPhoneNumber).ObservesCanExecute(() => IsNotBusy);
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
                if (_keepMeLoggedIn == value) return;
                SetProperty(ref _keepMeLoggedIn, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// JsonIgnore keeps the commands out of any JSON serialization of this view model.
        /// </summary>
        [JsonIgnore]
        public DelegateCommand RegisterUserCommand { get; }

        [JsonIgnore]
        public DelegateCommand LoginCommand { get; }

        [JsonIgnore]
        public DelegateCommand ResetPasswordCommand { get; }
        [JsonIgnore]
        public DelegateCommand LoginByPhoneNumberCommand { get; }


        private string _userName;
        /// <summary>
        /// The Required check runs through ValidateProperty in the setter. An empty value adds the
        /// localized message that LoginAsync later shows.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(JalviVo.Strings.Resources), ErrorMessageResourceName = nameof(JalviVo.Strings.Resources.UsernameCannotBeEmpty))]
        public string UserName
        {
            get => _userName;
            set
            {
                // A plain ordinal comparison. Unlike the phone-number page, the text is stored
                // without conversion.
                if (string.Equals(_userName, value, StringComparison.Ordinal)) return;
                ValidateProperty(value);
                SetProperty(ref _userName, value);
                OnPropertyChanged();
            }
        }


        private string _password;
        [Required(ErrorMessageResourceType = typeof(JalviVo.Strings.Resources), ErrorMessageResourceName = nameof(JalviVo.Strings.Resources.PasswordCannotBeEmpty))]
        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal) ) return;
                ValidateProperty(value);
                SetProperty(ref _password, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// async void because DelegateCommand takes a plain Action. The absolute path replaces the
        /// navigation stack with the phone-number page.
        /// </summary>
        private async void ExecuteLoginByPhoneNumber()
        {
            await _navigationService.NavigateAsync("/LoginByPhoneNumberPage");
        }

        /// <summary>
        /// IsBusy stays set while the modal page opens, which disables every command during the
        /// navigation.
        /// </summary>
        private async void ResetPassword()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("ResetPasswordPage", useModalNavigation: true);
            IsBusy = false;
        }

        private async Task LoginAsync()
        {
            // Set before the validation check. The error branch clears it before showing its
            // alert.
            IsBusy = true;

            // Errors come only from setters that have run. Fields the user never changed have not
            // been validated here.
            if (HasErrors)
            {
                var errors = GetAllErrors();
                IsBusy = false;
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), JalviVo.Strings.Resources.Ok);
            }
            else
            {

                // All stored users are materialized once. Both lookups below filter this list in
                // memory.
                var realmUsers = _realm.All<User>().ToList();
                var userInDatabase = realmUsers.FirstOrDefault(u =>
                    u.UserName.Equals(UserName, StringComparison.InvariantCultureIgnoreCase));


                // if the user has a saved token, and the user exists in the database; get the result locally
                if (Connectivity.NetworkAccess != NetworkAccess.Internet &&
                    userInDatabase != null &&
                    Helpers.Settings.Tokens.ContainsKey(userInDatabase.Id))
                {
                    // Hashes the UTF-8 password with SHA-256 and renders it as uppercase hex
                    // without dashes. For example, bytes AB and 01 become "AB01". It is compared
                    // case-insensitively with ClientPassword.
                    var passwordHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Password));
                    var hash = BitConverter.ToString(passwordHash).Replace("-", "").ToUpper();

                    var localUser = realmUsers.FirstOrDefault(u => u.UserName.Equals(UserName, StringComparison.InvariantCultureIgnoreCase) &&
                                                                   u.ClientPassword.Equals(hash, StringComparison.InvariantCultureIgnoreCase));

                    if (localUser != null)
                    {
                        if (KeepMeLoggedIn)
                        {
                            Helpers.Settings.LoginCredentials = new LoginCredentials
                            {
                                Username = UserName,
                                Password = Password,
                                KeepMeLoggedIn = KeepMeLoggedIn,
                                UserId = localUser.Id
                            };
                        }
                        Helpers.Settings.CurrentUserId = localUser.Id;

                        // HomePage opens as a new root. Unlike the phone-number page's path, no
                        // NavigateFromLoginPage parameter is passed.
                        await _navigationService.NavigateAsync("/MainPage/NavigationPage/HomePage");
                        IsBusy = false;
                        return;
                    }


                    IsBusy = false;
                    // The alert is dispatched to the main thread without awaiting it, so the
                    // method returns immediately after IsBusy is cleared.
                    _deviceService.BeginInvokeOnMainThread(async () =>
                        await _pageDialogService.DisplayAlertAsync(null, Resources.UserOrPassIsIncorrect, Resources.Ok));
                    return;
                }


                AspNetIdentityAuthenticationService.Models.AuthenticationResult result = null;

                // The authentication call runs on a thread-pool task. The await guarantees the
                // result is assigned before the switch.
                await Task.Run(async () =>
                {
                    result = await _authenticationService.LoginAsync(Helpers.AppConstants.AuthenticationUri, UserName, Password);
                });



                switch (result.Status)
                {
                    case AspNetIdentityAuthenticationService.Enums.AuthenticationStatus.Ok:

                        var user = userInDatabase;
                        try
                        {
                            // A user missing from Realm means a different account is signing in.
                            // Local data is deleted before the user record is fetched.
                            if (user == null)
                            {
                                await StartupCleanup();

                                // Single quotes in the username are doubled for the OData literal,
                                // so O'Neil becomes 'O''Neil'. The bearer token comes from the
                                // authentication result.
                                var odataResponse =
                                     await $"{AppConstants.OdataServiceUri}/User?$filter=(UserName eq '{UserName?.Replace("'", "''")}')"
                                         .WithOAuthBearerToken(result.Token).GetJsonAsync<OdataResponse<List<User>>>();

                                // When the server returns no user, the error is tracked, an alert
                                // is shown and sign-in stops without setting the current user.
                                user = odataResponse.Value.FirstOrDefault();
                                if (user == null)
                                {
                                    Crashes.TrackError(new Exception("Cannot get user with Odata - returned user is null"), new Dictionary<string, string>{{"Username", UserName}});
                                    IsBusy = false;
                                    await _pageDialogService.DisplayAlertAsync(null, "خطایی در سیستم رخ داده است", "تایید");
                                    return;
                                }

                            }

                            if (KeepMeLoggedIn)
                            {
                                Helpers.Settings.LoginCredentials = new LoginCredentials
                                {
                                    Username = UserName,
                                    Password = Password,
                                    KeepMeLoggedIn = KeepMeLoggedIn,
                                    UserId = user.Id
                                };
                            }
                        }
                        catch (FlurlHttpException httpException)
                        {
                            IsBusy = false;

                            

                            // Every HTTP failure is reported with the response body when content
                            // exists, even when no response arrived.
                            var sreverResponseBody = httpException.Call.Response?.Content is null
                                ? null
                                : await httpException.Call.Response?.Content?.ReadAsStringAsync();
                            var requestBody = httpException.Call.RequestBody;
                            Crashes.TrackError(httpException,
                                new Dictionary<string, string>
                                {
                                    { "UserName" , UserName},
                                    { "KeepMe" , KeepMeLoggedIn.ToString() },
                                    { "ServerResponseBody", sreverResponseBody ?? "Server Response Body is Null"},
                                    {"RequestBody", requestBody ?? "Request Body is Null"}
                                });
                            // The alert depends on whether the call completed. A server reply
                            // shows the unknown-issue message, and no reply shows the
                            // cannot-access-server message.
                            await _pageDialogService.DisplayAlertAsync(null,
                                httpException.Call.Completed ? Resources.UnkownIssue : Resources.CannotAccessServer, Resources.Ok);

                            return;
                        }
                        catch (Exception e)
                        {
                            IsBusy = false;
                            Crashes.TrackError(e, new Dictionary<string, string> { { "UserName", UserName },
                                { "KeepMe", KeepMeLoggedIn.ToString() } });
                            await _pageDialogService.DisplayAlertAsync(null, Resources.UnkownIssue, Resources.Ok);
                            return;
                        }

                        // The current user and token are stored only once the user is resolved.
                        // SyncPage then opens modally with the startup sync configuration.
                        Helpers.Settings.CurrentUserId = user.Id;
                        Helpers.Settings.CurrentUserToken = result.Token;

                        var syncNavigationParameters = new NavigationParameters
                        {
                            { "syncConfig", SyncConfigurations.StartupSyncConfig }
                        };
                        await _navigationService.NavigateAsync("SyncPage", syncNavigationParameters, useModalNavigation: true, animated: true);


                       
                        break;
                    // The non-success statuses each reset IsBusy and show their resource message.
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
                        // Any status not handled above fails loudly instead of leaving the page
                        // busy without feedback.
                        throw new ArgumentOutOfRangeException();

                }
            }

            // The final reset covers the validation-error branch and every switch case that
            // breaks.
            IsBusy = false;
        }

        /// <summary>
        /// Deletes every stored object of the listed types, including User, in one write
        /// transaction. No local user remains until sync repopulates them.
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

        /// <summary>
        /// IsBusy stays set while navigating to RegisterPage, which disables every command during
        /// the navigation.
        /// </summary>
        private async void RegisterUserAsync()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("RegisterPage");
            IsBusy = false;

        }
    }
}
