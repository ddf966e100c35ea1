/*
 * Carries one telemetry record: ids for the event, its parent, user and session, plus
 * organisational context, device and app details, area, type and custom properties. ToString
 * returns the record as JSON through JsonConvert.SerializeObject with no explicit settings.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.DeviceInfoReader;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    public class TelemetryEvent
    {
        public string Id { get; set; }
        public string EventId { get; set; }
        public string ParentEventId { get; set; }
        public string UserId { get; set; }
        public DateTime Date { get; set; }
        public string OpsRoleId { get; set; }
        public string LocationNumber { get; set; }
        public string CountryIsoCode { get; set; }
        public string BrandId { get; set; }
        public string RegionId { get; set; }
        public string SessionId { get; set; }
        public DevicePlatform DevicePlatform { get; set; }
        /// <summary>
        /// Holds a DeviceIdiom, the type that DeviceInfoReader.GetIdiomType returns, even though
        /// the property is named DeviceType.
        /// </summary>
        public DeviceIdiom DeviceType { get; set; }
        public string PlatformVersion { get; set; }
        public string AppVersion { get; set; }
        public string RootScreenId { get; set; }
        public TelemetryApplication AppId { get; set; }
        public TelemetryArea Area { get; set; }
        public TelemetryType Type { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
