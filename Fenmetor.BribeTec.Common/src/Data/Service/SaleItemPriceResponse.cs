/*
 * Price result for one sale item read from JSON.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class SaleItemPriceResponse
    {
        /// <summary>
        /// The JSON key is the capitalised "Key", unlike the camel-case keys of the other
        /// properties.
        /// </summary>
        [JsonProperty("Key")]
        public Key Key { get; set; }

        /// <summary>
        /// Quantity and the three amounts below are float, while TotalAmount is decimal. These
        /// values may show binary rounding that TotalAmount does not.
        /// </summary>
        [JsonProperty("quantity")]
        public float Quantity { get; set; }

        [JsonProperty("overrideUnitPrice")]
        public float OverrideUnitPrice { get; set; }

        [JsonProperty("subtotalAmount")]
        public float SubtotalAmount { get; set; }

        [JsonProperty("discountSubtotalAmount")]
        public float DiscountSubtotalAmount { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("requiresApproval")]
        public bool RequiresApproval { get; set; }

        [JsonProperty("isVariable")]
        public bool IsVariable { get; set; }
    }
}
