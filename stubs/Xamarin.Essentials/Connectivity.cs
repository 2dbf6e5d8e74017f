// Stands in for Xamarin.Essentials Connectivity: the device is online unless a test says otherwise.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>Internet by default; the setter is the stand-in's switch for tests (e.g. airplane mode).</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
