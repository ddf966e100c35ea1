/*
 * Gets a Xamarin.Essentials Location asynchronously for a given GeolocationRequest.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IGeolocator
    {
        Task<Location> GetUserLocation(GeolocationRequest request);
    }
}
