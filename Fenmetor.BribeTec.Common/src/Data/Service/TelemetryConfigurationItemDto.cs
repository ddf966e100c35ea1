using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// An analytic custom event configured for the user or centre, cached as an SQLite table;
    /// telemetry leaves out the events whose Name is listed. Names may repeat, so there is no key.
    /// </summary>
    public class TelemetryConfigurationItemDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
