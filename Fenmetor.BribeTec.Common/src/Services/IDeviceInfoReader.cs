/*
 * Reports the device platform and its version string, and fetches the device idiom asynchronously.
 */
using MimeKit;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data.DeviceInfoReader;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDeviceInfoReader
    {
        DevicePlatform DevicePlatform { get; }
        string PlatformVersion { get; }
        Task<DeviceIdiom> GetIdiomType();
    }
}
