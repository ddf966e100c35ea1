// Stand-in for Xamarin.Essentials' Geolocation, GeolocationRequest, GeolocationAccuracy and
// Location (its netstandard build only throws), written from the callers Geolocator.cs,
// IGeolocator.cs and CentrePickerBaseViewModel.cs: GetLocationAsync(request), a request built from
// GeolocationAccuracy.Medium, and a Location's Latitude and Longitude. There is no position sensor
// here: the answer is CurrentLocation, which a host may set (null, "no position", by default).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Location CurrentLocation { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(CurrentLocation);
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        internal GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
