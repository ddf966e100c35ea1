/*
 * Entitlement counts (remaining, total and used) for a location and usage type, read from JSON
 * along with related links.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class FreeVisits
    {
        [JsonProperty("remainingEntitlementValue")]
        public int RemainingEntitlement { get; set; }

        [JsonProperty("totalEntitlementValue")]
        public int TotalEntitlement { get; set; }

        /// <summary>
        /// Typed as string, unlike the int remaining and total counts, so it must be parsed before
        /// any arithmetic.
        /// </summary>
        [JsonProperty("usedEntitlementValue")]
        public string UsedEntitlement { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        [JsonProperty("usageTypeId")]
        public string UsageTypeId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("links")]
        public List<Link> Links { get; set; }
    }
}
