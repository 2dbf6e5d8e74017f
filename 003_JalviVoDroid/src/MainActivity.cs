using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using JalviVo.Droid.Services;
using JalviVo.Services.Interfaces;
using JalviVo.Views;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms.Platform.Android;

namespace JalviVo.Droid
{
    /// <summary>
    /// Hosts the Forms app. SplashActivity starts it with the launching intent's extras; being
    /// single-task, a running instance gets later launches through OnNewIntent.
    /// </summary>
    [Activity(Label = "@string/ApplicationName",
        Icon = "@mipmap/ic_launcher",
        Theme = "@style/MainTheme",
        LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The pages reach ICommonServices through DependencyService, not the container.
            Xamarin.Forms.DependencyService.Register<ICommonServices, CommonServices>();

            LoadApplication(new App(new AndroidInitializer()));

            HandleLaunchExtras(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleLaunchExtras(intent);
        }

        /// <summary>
        /// "Referer Link" is the payment gateway's return link: shown at once on the main page, or
        /// kept for MainPageViewModel until the main page opens. "Title" and "Message" are the
        /// texts of a tapped notification, shown in NotificationMessagePage.
        /// </summary>
        private void HandleLaunchExtras(Intent intent)
        {
            var refererLink = intent?.GetStringExtra("Referer Link");
            if (refererLink != null)
            {
                if (Xamarin.Forms.Application.Current.MainPage is MainPage mainPage)
                {
                    mainPage.ShowOrderResult?.Invoke(refererLink);
                }
                else
                {
                    MainPage.OrderData = refererLink;
                }
            }

            var message = intent?.GetStringExtra("Message");
            if (message != null)
            {
                var navigationService = ((App)Xamarin.Forms.Application.Current).Container.Resolve<INavigationService>();
                _ = navigationService.NavigateAsync(nameof(NotificationMessagePage), new NavigationParameters
                {
                    { "Title", intent.GetStringExtra("Title") },
                    { "Message", message }
                }, useModalNavigation: true);
            }
        }
    }
}
