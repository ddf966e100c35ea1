/*
 * Fetches the device location with Xamarin.Essentials on the main thread and returns a task the
 * caller can await from any thread. A TaskCompletionSource bridges the two: the queued delegate
 * sets the location as the result or passes on any exception. The caller therefore sees the same
 * exception types that GetLocationAsync throws.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class Geolocator : IGeolocator
    {
        public Task<Location> GetUserLocation(GeolocationRequest request)
        {
            var tcs = new TaskCompletionSource<Location>();

            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    try
                    {
                        var location = await Geolocation.GetLocationAsync(request).ConfigureAwait(false);
                        tcs.TrySetResult(location);
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        tcs.TrySetException(fnsEx);
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                        tcs.TrySetException(fneEx);
                    }
                    catch (PermissionException pEx)
                    {
                        tcs.TrySetException(pEx);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });

            return tcs.Task;
        }
    }
}
