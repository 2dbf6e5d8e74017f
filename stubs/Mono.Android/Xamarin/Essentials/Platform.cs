// Stands in for Xamarin.Essentials.Platform on Android: Init, CurrentActivity (the foreground activity once Init ran) and AppContext.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static bool Initialized;

        public static global::Android.App.Activity CurrentActivity => Initialized ? global::Android.App.AndroidHost.CurrentActivity : null;
        public static global::Android.Content.Context AppContext => global::Android.App.Application.Context;

        // The browser hands the app's own links (a payment page's return link) to Android, which
        // starts the activity whose IntentFilter names the scheme.
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Initialized = true;
            Browser.AppLinkHandler = link =>
            {
                global::Android.App.AndroidHost.OpenLink(link.OriginalString);
                return System.Threading.Tasks.Task.CompletedTask;
            };
        }
    }
}
