/*
 * Boots the Prism app and wires its services. RegisterTypes fills the container before
 * OnInitialized runs, and OnInitialized then loads the XAML and opens the splash page by the name
 * RegisterForNavigation gave it. The static RealmConfiguration and UserLoggedOut are shared by the
 * whole app. LogoutUserAsync and RetryLoginAsync both work on the session kept in Settings. The
 * first clears the token, stored credentials and user id and resets navigation to the login page;
 * the second uses the stored credentials to fetch a fresh token.
 */
using System;
using System.Threading.Tasks;
using AspNetIdentityAuthenticationService;
using AspNetIdentityAuthenticationService.Enums;
using AspNetIdentityAuthenticationService.Interfaces;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Services;
using JalviVo.Services.Interfaces;
using JalviVo.Views;
using Polly;
using Polly.Registry;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Logging;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace JalviVo
{
    /// <summary>
    /// The Prism application: registers the services and pages, then opens the splash page.
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The one local database that every view model and the sync service open.
        /// </summary>
        public static RealmConfiguration RealmConfiguration { get; } = new RealmConfiguration("JalviVo.realm");

        /// <summary>
        /// Set by LogoutUserAsync, so a sync that ends in a logout can tell afterwards.
        /// </summary>
        public static bool UserLoggedOut { get; set; }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// The method is async void because Prism's override returns void, so an exception from the
        /// navigation reaches no caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the App.xaml resources before any page is created, so the pages opened by the
            // navigation below can use them.
            InitializeComponent();

            await NavigationService.NavigateAsync(nameof(SplashScreenPage));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register, not RegisterSingleton: each Resolve, as in RetryLoginAsync, builds a new
            // AuthenticationService.
            containerRegistry.Register<IAuthenticationService, AuthenticationService>();

            // Calls that found no server are tried twice more before the caller sees the error.
            var apiCallPolicy = Policy.Handle<FlurlHttpException>(e => !e.Call.Completed)
                .WaitAndRetryAsync(2, attempt => TimeSpan.FromSeconds(attempt));
            // The waits grow with the attempt number: 1 s before the second try and 2 s before the
            // third. A call that never gets a response therefore fails after three tries and about
            // 3 s of waiting. Calls that did complete, including HTTP error statuses, are not
            // retried. Consumers fetch the policy through the read-only registry by
            // AppConstants.ApiCallPolicyKey.
            containerRegistry.RegisterInstance<IReadOnlyPolicyRegistry<string>>(
                new PolicyRegistry { { AppConstants.ApiCallPolicyKey, apiCallPolicy } });

            // One logger object is shared by everything that asks for ILogger.
            containerRegistry.RegisterSingleton<ILogger, ConsoleLogger>();

            // One instance serves both names, so progress events reach every subscriber.
            containerRegistry.RegisterSingleton<SyncService>();
            // The factory hands back the instance already held for the concrete SyncService
            // registration rather than building its own.
            containerRegistry.RegisterSingleton<ISyncService>(container => container.Resolve<SyncService>());

            // Each page is registered under its class name, which is the string NavigateAsync
            // uses, as in nameof(SplashScreenPage) and "/LoginByPhoneNumberPage" here. A page not
            // listed cannot be reached by name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<AboutRalronexOverviewPage>();
            containerRegistry.RegisterForNavigation<AboutRalronexPage>();
            containerRegistry.RegisterForNavigation<AddMedicalDevicePage>();
            containerRegistry.RegisterForNavigation<AllChartsOverviewPage>();
            containerRegistry.RegisterForNavigation<ArticleSearchPage>();
            containerRegistry.RegisterForNavigation<BloodGlucoseChartPage>();
            containerRegistry.RegisterForNavigation<BloodGlucoseChartsPage>();
            containerRegistry.RegisterForNavigation<BloodGlucoseOverviewPage>();
            containerRegistry.RegisterForNavigation<BloodGlucosePage>();
            containerRegistry.RegisterForNavigation<CGMChartPage>();
            containerRegistry.RegisterForNavigation<ChangePasswordPage>();
            containerRegistry.RegisterForNavigation<CheckoutBasketPage>();
            containerRegistry.RegisterForNavigation<ContactusPage>();
            containerRegistry.RegisterForNavigation<DailyBloodGlucosePage>();
            containerRegistry.RegisterForNavigation<EditBloodGlucosePage>();
            containerRegistry.RegisterForNavigation<EditBloodPressurePage>();
            containerRegistry.RegisterForNavigation<EditHbA1cPage>();
            containerRegistry.RegisterForNavigation<EditMigraineAttackPage>();
            containerRegistry.RegisterForNavigation<EditReminderPage>();
            containerRegistry.RegisterForNavigation<EditUserAddressPage>();
            containerRegistry.RegisterForNavigation<EditWeightPage>();
            containerRegistry.RegisterForNavigation<FinalizingOrderPage>();
            containerRegistry.RegisterForNavigation<HomePage>();
            containerRegistry.RegisterForNavigation<LoginByPhoneNumberPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<ManualSyncPage>();
            containerRegistry.RegisterForNavigation<MedicalDevicesPage>();
            containerRegistry.RegisterForNavigation<MyBloodGlucoseChartPage>();
            containerRegistry.RegisterForNavigation<MyBloodGlucoseNotebookPage>();
            containerRegistry.RegisterForNavigation<MyBloodGlucoseWebViewPage>();
            containerRegistry.RegisterForNavigation<NotificationMessagePage>();
            containerRegistry.RegisterForNavigation<ProductDetailsPage>();
            containerRegistry.RegisterForNavigation<ProductsPage>();
            containerRegistry.RegisterForNavigation<RegisterPage>();
            containerRegistry.RegisterForNavigation<ResetPasswordPage>();
            containerRegistry.RegisterForNavigation<RulesPage>();
            containerRegistry.RegisterForNavigation<ShowOrderDetailPage>();
            containerRegistry.RegisterForNavigation<SplashScreenPage>();
            containerRegistry.RegisterForNavigation<SyncPage>();
            containerRegistry.RegisterForNavigation<TicketPage>();
            containerRegistry.RegisterForNavigation<UserProfilePage>();
            containerRegistry.RegisterForNavigation<WeightChartPage>();
            containerRegistry.RegisterForNavigation<WeightOverviewPage>();
            containerRegistry.RegisterForNavigation<WeightPage>();
            containerRegistry.RegisterForNavigation<MigraneAttackPage>();
            containerRegistry.RegisterForNavigation<BloodPressurePage>();
            containerRegistry.RegisterForNavigation<BloodPressureOverviewPage>();
            containerRegistry.RegisterForNavigation<BloodPressureChartPage>();
            containerRegistry.RegisterForNavigation<ShowArticlePage>();
            containerRegistry.RegisterForNavigation<ArticlesPage>();
            containerRegistry.RegisterForNavigation<AddressPage>();
            containerRegistry.RegisterForNavigation<SelectUserAddressPage>();
            containerRegistry.RegisterForNavigation<OrdersPage>();
            containerRegistry.RegisterForNavigation<RemindersPage>();
            containerRegistry.RegisterForNavigation<VerificationCodePage>();
        }

        /// <summary>
        /// Forgets the session (token and stored credentials) and returns to the login page.
        /// </summary>
        public async Task LogoutUserAsync()
        {
            // The flag is set before the session fields are cleared. This class only ever sets it
            // to true, so whoever reads it decides when it goes back.
            UserLoggedOut = true;
            // All three values go to null, so nothing of the old session can be reused.
            // RetryLoginAsync also returns false after this, since no credentials remain.
            Settings.CurrentUserToken = null;
            Settings.LoginCredentials = null;
            Settings.CurrentUserId = null;

            // The leading slash makes an absolute navigation that replaces the whole page stack,
            // so Back cannot return to the signed-in pages.
            await NavigationService.NavigateAsync("/LoginByPhoneNumberPage");
        }

        /// <summary>
        /// Logs in again with the stored credentials; true when a new token was stored.
        /// </summary>
        public async Task<bool> RetryLoginAsync()
        {
            // The credentials are read once into a local, so the null check and the use below see
            // the same value.
            var credentials = Settings.LoginCredentials;
            if (credentials == null)
            {
                return false;
            }

            // Each call gets a new AuthenticationService, and the status of its LoginAsync alone
            // decides the result.
            var result = await Container.Resolve<IAuthenticationService>()
                .LoginAsync(AppConstants.AuthenticationUri, credentials.Username, credentials.Password);
            if (result.Status != AuthenticationStatus.Ok)
            {
                return false;
            }

            // Only the token is replaced; CurrentUserId and the stored credentials stay as they
            // were.
            Settings.CurrentUserToken = result.Token;
            return true;
        }
    }
}
