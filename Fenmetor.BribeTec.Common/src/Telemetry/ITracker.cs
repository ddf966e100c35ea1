/*
 * A disposable tracker that collects named properties, an exception, and a success status with a
 * message.
 */
using System;

namespace Fenmetor.BribeTec.Common.Telemetry
{
    public interface ITracker : IDisposable
    {
        bool IsTelemetryDataSuccessful { get; set; }

        void SetException(Exception ex);

        void AddProperty(string name, string value);

        void SetStatusAndMessage(bool isSuccessful, string message);
    }
}
