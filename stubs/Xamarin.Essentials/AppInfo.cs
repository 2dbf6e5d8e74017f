// Stands in for Xamarin.Essentials AppInfo: the version the app's package would declare.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => "1.0.0";
    }
}
