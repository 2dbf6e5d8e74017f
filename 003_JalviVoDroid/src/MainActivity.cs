using Android.App;
using Android.Content.PM;
using Android.OS;
using JalviVo.Droid.Services;
using JalviVo.Services.Interfaces;
using Xamarin.Forms.Platform.Android;

namespace JalviVo.Droid
{
    /// <summary>
    /// Hosts the Forms app. SplashActivity starts it with the launching intent's extras.
    /// </summary>
    [Activity(Label = "@string/ApplicationName",
        Icon = "@mipmap/ic_launcher",
        Theme = "@style/MainTheme",
        LaunchMode = LaunchMode.SingleTop,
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
        }
    }
}
