// Stand-in for the Plugin.Connectivity package (not served here): the members the app calls.
// IsRemoteReachable really opens a TCP connection to the address's host and port.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        Task<bool> IsRemoteReachable(string host, TimeSpan timeout);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new TcpConnectivity();

        private class TcpConnectivity : IConnectivity
        {
            public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

            /// <summary>
            /// Reachable when a TCP connection to the host opens within the timeout. The host may be
            /// a plain name or an absolute address, whose scheme gives the default port.
            /// </summary>
            public async Task<bool> IsRemoteReachable(string host, TimeSpan timeout)
            {
                var uri = Uri.TryCreate(host, UriKind.Absolute, out var absolute) ? absolute : new Uri("http://" + host);
                try
                {
                    using (var client = new TcpClient())
                    {
                        var connect = client.ConnectAsync(uri.Host, uri.Port);
                        return await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) == connect
                            && client.Connected;
                    }
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
