/*
 * Supplies a shared IConnectivity, defaulting lazily to CrossConnectivity.Current; assigning null
 * makes the next read fall back to that default again.
 */
using Plugin.Connectivity.Abstractions;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public static class Connectivity
    {
        static IConnectivity connectivity;
        public static IConnectivity Instance
        {
            get => connectivity ?? (connectivity = Plugin.Connectivity.CrossConnectivity.Current);
            set => connectivity = value;
        }
    }
}
