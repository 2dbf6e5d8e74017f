// Stands in for Xamarin.Essentials Geolocation: the device's position is a settable value (Tehran by default).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public static class Geolocation
    {
        /// <summary>Where the device is; null means no fix (GetLocationAsync then answers null).</summary>
        public static Location CurrentLocation { get; set; } = new Location(35.6892, 51.3890);

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var current = CurrentLocation;
            return Task.FromResult(current == null ? null : new Location(current.Latitude, current.Longitude));
        }
    }
}
