/*
 * Gets a WiFi identifier as a string, asynchronously.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public interface IWiFiHelper
    {
        Task<string> GetWifiId();
    }
}
