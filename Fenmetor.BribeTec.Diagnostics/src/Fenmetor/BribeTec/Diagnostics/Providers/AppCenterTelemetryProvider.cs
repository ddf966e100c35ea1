using System;
using System.Collections.Generic;
using System.Globalization;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Fenmetor.BribeTec.Diagnostics.Providers
{
    /// <summary>
    /// Sends telemetry to App Center: events to Analytics, errors to Crashes, and the signed-in
    /// user's id with both. The app secret is configured by the platform head, so Initialize only
    /// starts the two services.
    /// </summary>
    public class AppCenterTelemetryProvider : ITelemetryProvider
    {
        public string Name => "AppCenter";

        public void Initialize()
        {
            AppCenter.Start(typeof(Analytics), typeof(Crashes));
        }

        public void TrackEvent(string eventName, Dictionary<string, string> properties)
        {
            Analytics.TrackEvent(eventName, properties);
        }

        /// <summary>
        /// The event goes under its generated Id; its fields and custom properties become the
        /// event's properties. Empty fields are left out, and a custom property overrides a field
        /// of the same name.
        /// </summary>
        public void TrackEvent(TelemetryEvent telemetryEvent)
        {
            var properties = new Dictionary<string, string>
            {
                { nameof(TelemetryEvent.EventId), telemetryEvent.EventId },
                { nameof(TelemetryEvent.ParentEventId), telemetryEvent.ParentEventId },
                { nameof(TelemetryEvent.RootScreenId), telemetryEvent.RootScreenId },
                { nameof(TelemetryEvent.UserId), telemetryEvent.UserId },
                { nameof(TelemetryEvent.Date), telemetryEvent.Date.ToString("o", CultureInfo.InvariantCulture) },
                { nameof(TelemetryEvent.OpsRoleId), telemetryEvent.OpsRoleId },
                { nameof(TelemetryEvent.LocationNumber), telemetryEvent.LocationNumber },
                { nameof(TelemetryEvent.CountryIsoCode), telemetryEvent.CountryIsoCode },
                { nameof(TelemetryEvent.BrandId), telemetryEvent.BrandId },
                { nameof(TelemetryEvent.RegionId), telemetryEvent.RegionId },
                { nameof(TelemetryEvent.SessionId), telemetryEvent.SessionId },
                { nameof(TelemetryEvent.DevicePlatform), telemetryEvent.DevicePlatform.ToString() },
                { nameof(TelemetryEvent.DeviceType), telemetryEvent.DeviceType.ToString() },
                { nameof(TelemetryEvent.PlatformVersion), telemetryEvent.PlatformVersion },
                { nameof(TelemetryEvent.AppVersion), telemetryEvent.AppVersion },
                { nameof(TelemetryEvent.AppId), telemetryEvent.AppId.ToString() },
                { nameof(TelemetryEvent.Area), telemetryEvent.Area.ToString() },
                { nameof(TelemetryEvent.Type), telemetryEvent.Type.ToString() },
            };

            foreach (var customProperty in telemetryEvent.CustomProperties ?? new Dictionary<string, string>())
            {
                properties[customProperty.Key] = customProperty.Value;
            }

            var sent = new Dictionary<string, string>();
            foreach (var property in properties)
            {
                if (!string.IsNullOrEmpty(property.Value))
                {
                    sent.Add(property.Key, property.Value);
                }
            }

            Analytics.TrackEvent(telemetryEvent.Id, sent);
        }

        public void TrackError(Exception exception, Dictionary<string, string> properties)
        {
            Crashes.TrackError(exception, properties);
        }

        /// <summary>
        /// Null (on logout) clears the id.
        /// </summary>
        public void SetLoggedUserId(string userId)
        {
            AppCenter.SetUserId(userId);
        }
    }
}
