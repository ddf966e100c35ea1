/*
 * Times one tracked operation and sends its telemetry when disposed. The constructor starts a
 * stopwatch. Callers then set success, message, exception and custom properties on the shared
 * TelemetryData. Dispose stamps the elapsed milliseconds and sends the built properties, through
 * the service if one was given and otherwise through Telemetry.TrackEvent under the data's name.
 */
using System;
using System.Net.Http;
using Fenmetor.BribeTec.Common.Telemetry;

namespace Fenmetor.BribeTec.Diagnostics
{
    public sealed class Tracker : Common.Telemetry.ITracker
    {
        readonly System.Diagnostics.Stopwatch _timer;
        readonly Common.TelemetryEvents.TelemetryData _telemetryData;
        readonly ITelemetryService _telemetryService;

        /// <summary>
        /// The telemetry data is required, and a null value throws ArgumentNullException. The
        /// service may be null, which makes EndTracking use the fallback path.
        /// </summary>
        internal Tracker(Common.TelemetryEvents.TelemetryData telemetryData, ITelemetryService telemetryService)
        {
            _telemetryService = telemetryService;
            _telemetryData = telemetryData ??  throw new ArgumentNullException(nameof(telemetryData));

            _timer = new System.Diagnostics.Stopwatch();
            _timer.Start();
        }

        public bool IsTelemetryDataSuccessful
        {
            get => _telemetryData.IsSuccessful;
            set => _telemetryData.IsSuccessful = value;
        }

        public void Dispose()
        {
            EndTracking();
        }
        public void SetException(Exception ex)
        {
            // Recording an exception also marks the operation failed, though a later setter or
            // SetStatusAndMessage call can overwrite that flag.
            _telemetryData.IsSuccessful = false;
            _telemetryData.Exception = ex;
        }

        public void AddProperty(string name, string value)
        {
            _telemetryData.CustomProperties.Add(name, value);
        }

        public void SetStatusAndMessage(bool isSuccessful, string message)
        {
            _telemetryData.IsSuccessful = isSuccessful;
            _telemetryData.Message = message;
        }

        void EndTracking()
        {
            // The duration is read before the timer stops, so it covers construction through
            // dispose. Each Dispose call sends again with the time elapsed so far.
            _telemetryData.Duration = _timer.ElapsedMilliseconds;
            _timer.Stop();

            // Any exception thrown while sending is swallowed, so disposing never throws from
            // here.
            try
            {
                if (_telemetryService != null)
                    _telemetryService.TrackDebugInfo(_telemetryData.BuildProperties());
                else
                    Telemetry.TrackEvent(_telemetryData.Name, _telemetryData.BuildProperties());
            }
            catch
            {
            }
        }
    }
}
