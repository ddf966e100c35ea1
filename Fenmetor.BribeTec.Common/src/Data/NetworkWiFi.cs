/*
 * Holds one Wi-Fi SSID as a compile-time constant, which the compiler copies into every caller.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public static class NetworkWiFi
    {
        public const string FenmetorNetworkWiFiSsid = "regusnetwifi";
    }
}
