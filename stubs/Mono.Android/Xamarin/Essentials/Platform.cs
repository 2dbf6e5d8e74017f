// Stands in for Xamarin.Essentials.Platform on Android: Init, CurrentActivity (the foreground activity once Init ran) and AppContext.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static bool Initialized;

        public static global::Android.App.Activity CurrentActivity => Initialized ? global::Android.App.AndroidHost.CurrentActivity : null;
        public static global::Android.Content.Context AppContext => global::Android.App.Application.Context;

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => Initialized = true;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
