using System;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    /// <summary>
    /// Reports an exception to the telemetry providers from where it is caught.
    /// </summary>
    public static class ExceptionExtensions
    {
        public static void TrackError(this Exception exception) => Telemetry.TrackError(exception);
    }
}
