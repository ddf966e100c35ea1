/*
 * A named telemetry sink with an Initialize call. It records events, and errors with string
 * properties, and takes the logged-in user id.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Telemetry
{
    public interface ITelemetryProvider
    {
        string Name { get; }
        
        void Initialize();

		/// <summary>
		/// Obsolete is set without the error flag, so existing calls still build but raise a
		/// warning.
		/// </summary>
		[Obsolete("Use method TrackEvent(TelemetryEvent telemetryEvent) instead")]
		void TrackEvent(string eventName, Dictionary<string, string> properties);

        void TrackEvent(TelemetryEvent telemetryEvent);

        void TrackError(Exception exception, Dictionary<string, string> properties);
        
        void SetLoggedUserId(string userId);

    }
}
