using System;

namespace Fenmetor.BribeTec.Common.Exceptions
{
    /// <summary>
    /// Raised when an operation needs the network and the device is offline.
    /// </summary>
    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message)
        {
        }
    }
}
