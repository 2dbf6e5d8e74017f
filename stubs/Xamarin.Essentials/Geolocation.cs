// Stands in for Xamarin.Essentials Geolocation: the device's position is a settable value (Tehran by default), or a settable failure.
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
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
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
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Geolocation
    {
        /// <summary>Where the device is; null means no fix (GetLocationAsync then answers null).</summary>
        public static Location CurrentLocation { get; set; } = new Location(35.6892, 51.3890);

        /// <summary>When set, GetLocationAsync throws it (e.g. a PermissionException for a denied permission).</summary>
        public static Exception Failure { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (Failure != null)
            {
                return Task.FromException<Location>(Failure);
            }
            var current = CurrentLocation;
            return Task.FromResult(current == null ? null : new Location(current.Latitude, current.Longitude));
        }
    }
}
