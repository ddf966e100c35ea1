/*
 * Reads the device platform, OS version and idiom from Xamarin.Essentials DeviceInfo and maps them
 * onto the app's own DevicePlatform and DeviceIdiom enums by matching their string names. Platform
 * and version are read once and kept in fields. The idiom is kept too, except on UWP, where
 * GetIdiomType reads it on the main thread on each call. GetIdiomType reads DevicePlatform first,
 * so the platform is settled before the idiom is fetched.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data.DeviceInfoReader;
namespace Fenmetor.BribeTec.Common.Services
{
    [ExcludeFromCodeCoverage]
    public class DeviceInfoReader : IDeviceInfoReader
    {
        private DevicePlatform? _devicePlatform;
        private string _platformVersion;
        private DeviceIdiom? _idiomType;

        public DevicePlatform DevicePlatform
        {
            get
            {
                // Once set, the platform does not change for this object.
                if (_devicePlatform != null)
                    return _devicePlatform.Value;
                _devicePlatform = MapPlatform(Xamarin.Essentials.DeviceInfo.Platform.ToString());
                return _devicePlatform.Value;
            }
        }
        public string PlatformVersion
        {
            get
            {
                // The check uses IsNullOrEmpty, so an empty version string is fetched again on the
                // next read.
                if (string.IsNullOrEmpty(_platformVersion))
                    _platformVersion = Xamarin.Essentials.DeviceInfo.VersionString;
                return _platformVersion;
            }
        }

        public async Task<DeviceIdiom> GetIdiomType()
        {            
            if (DevicePlatform != DevicePlatform.Uwp)
            {
                if (_idiomType != null)
                    return _idiomType.Value;
                _idiomType = MapIdiom(Xamarin.Essentials.DeviceInfo.Idiom.ToString());
                return _idiomType.Value;
            }
           
            // On UWP the result is not cached. The lambda runs on the main thread through
            // BeginInvokeOnMainThread, and its result completes the task the caller awaits.
            var taskCompletionSource = new TaskCompletionSource<DeviceIdiom>();
            Device.BeginInvokeOnMainThread(() => { taskCompletionSource.SetResult(MapIdiom(Xamarin.Essentials.DeviceInfo.Idiom.ToString())); });
            // ConfigureAwait(false) lets the method resume off the main thread once the result is
            // set.
            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        private DeviceIdiom MapIdiom(string idiom)
        {
            // Matching is exact and case-sensitive. Any name not listed, for example "Watch", maps
            // to DeviceIdiom.Other.
            switch (idiom)
            {
                case "Phone": return DeviceIdiom.Phone;
                case "Tablet": return DeviceIdiom.Tablet;
                case "Desktop": return DeviceIdiom.Desktop;
                case "TV": return DeviceIdiom.Tv;
            }

            return DeviceIdiom.Other;
        }

        private DevicePlatform MapPlatform(string platform)
        {
            // Likewise, any platform name other than these three maps to DevicePlatform.Other.
            switch (platform)
            {
                case "iOS": return DevicePlatform.Ios;
                case "Android": return DevicePlatform.Android;
                case "UWP": return DevicePlatform.Uwp;
            }

            return DevicePlatform.Other;
        }
    }
}
