/*
 * Opens a URL, given as a string, asynchronously on the device.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDeviceHelper
    {
        Task OpenUrl(string url);
    }
}
