/*
 * Opens a URL with the platform launcher, posting the launch to the UI thread so callers on any
 * thread can use it.
 */
using Fenmetor.BribeTec.Common.Services;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class DeviceHelper : IDeviceHelper
    {
        public async Task OpenUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // The returned task does not wait for the launch. It completes once the work is
                // queued, and an empty or null url does nothing.
                Device.BeginInvokeOnMainThread(async () => await Launcher.OpenAsync(url).ConfigureAwait(false));
            }
        }
    }
}
