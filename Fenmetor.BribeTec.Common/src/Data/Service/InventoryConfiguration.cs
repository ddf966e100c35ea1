/*
 * One layout option of an inventory item, read from JSON, with its capacity, area, default flag,
 * location and the product it maps to.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class InventoryConfiguration
    {
        /// <summary>
        /// Bound to the JSON key inventoryConfigurationTypeId, so Id holds the configuration type's
        /// id.
        /// </summary>
        [JsonProperty("inventoryConfigurationTypeId")]
        public int Id { get; set; }

        /// <summary>
        /// Bound to the JSON key delegates.
        /// </summary>
        [JsonProperty("delegates")]
        public int MaxDelegates { get; set; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }

        [JsonProperty("inventoryArea")]
        public double Area { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("productVariantId")]
        public int ProductVariantId { get; set; }

        [JsonProperty("productTypeId")]
        public int ProductTypeId { get; set; }

        [JsonProperty("productDescription")]
        public string ProductDescription { get; set; }
    }
}
