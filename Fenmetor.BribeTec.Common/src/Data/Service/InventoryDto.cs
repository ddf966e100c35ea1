/*
 * Inventory item as read from JSON, with its country, location, description, notes,
 * configurations, allocations, external references and links. Two extra collections are marked
 * JsonIgnore and so hold only what code assigns.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class InventoryDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("countryISOCode3")]
        public string CountryIsoCode3 { get; set; }

        /// <summary>
        /// Bound to the JSON key locationNumber, but named CentreNumber here and typed int, whereas
        /// other classes here keep locationNumber as a string.
        /// </summary>
        [JsonProperty("locationNumber")]
        public int CentreNumber { get; set; }

        [JsonProperty("inventoryDescription")]
        public string Description { get; set; }

        [JsonProperty("vcSuitability")]
        public int VideoConferenceSuitability { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("inventoryConfigurations")]
        public List<InventoryConfiguration> Configurations { get; set; }

        [JsonProperty("inventoryAllocations")]
        public List<InventoryAllocation> Allocations { get; set; }

        [JsonProperty("externalReferenceIds")]
        public List<ExternalReference> ExternalReferences { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("links")]
        public List<Link> Links { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so it is neither written to nor filled from JSON and stays null until
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<int> SourceProduct { get; set; }

        [JsonIgnore]
        public IEnumerable<InventoryConfiguration> SourceConfigurations { get; set; }
    }

}
