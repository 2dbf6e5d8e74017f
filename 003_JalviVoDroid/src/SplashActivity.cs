/*
 * Acts as the launcher entry point and immediately hands off to MainActivity. It forwards any
 * launch extras, and the link URL when the app was opened through a link. It then finishes itself,
 * so the splash never stays in the back stack.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;

namespace JalviVo.Droid
{
    /// <summary>
    /// The intent filter lets links with the "ralronex" scheme open the app through this splash screen.
    /// </summary>
    [Activity(Label = "@string/ApplicationName",
       Icon = "@mipmap/ic_launcher",
       Theme = "@style/SplashTheme",
       MainLauncher = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "ralronex")]
    public class SplashActivity : AppCompatActivity
    {
        #region Private Fields 
        // Log tag used for every log line in this activity.
        const string tag = "HowAreYouToday";
        #endregion


        #region Overridden Methods 
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Android.Content.Intent intent = new Android.Content.Intent(this, typeof(MainActivity));
            // Data is set only when the app is opened through a link. It is null for a normal
            // launch from the launcher.
            Android.Net.Uri uri = this.Intent?.Data;
            string url = uri?.ToString();

            Log.Info(tag, "Splash Activity OnCreate Executed.");
            if (this.Intent?.Extras != null)
            {
                // Copies every incoming extra, for example from a tapped notification, so that
                // MainActivity receives it unchanged.
                intent.PutExtras(this.Intent.Extras);
                Log.Info(tag, this.Intent.Extras.ToString());
            }

            if (url != null)
            {
                // The receiving activity must look up the link under this exact key, including the
                // space.
                intent.PutExtra("Referer Link", url);
                Log.Info(tag, url);
            }

            StartActivity(intent);
            // Finishing here means the Back button in MainActivity does not return to the splash
            // screen.
            this.Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Log.Info(tag, "Splash Activity OnResume Executed.");
        }
        #endregion
    }
}
