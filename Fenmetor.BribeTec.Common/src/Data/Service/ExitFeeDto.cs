/*
 * Fee record read from JSON, with its current and original value, waiver flags, currency symbol,
 * reference and owning service. It has no SQLite mapping.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ExitFeeDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("value")]
        public decimal Value { get; set; }
        
        /// <summary>
        /// CustomerCanWaive and CanWaive map separate JSON keys, and nothing here ties them
        /// together.
        /// </summary>
        [JsonProperty("customerCanWaive")]
        public bool CustomerCanWaive { get; set; }
        
        [JsonProperty("originalValue")]
        public decimal OriginalValue { get; set; }
        
        [JsonProperty("reference")]
        public string Reference { get; set; }

        /// <summary>
        /// Bound to the JSON key OfferName exactly as written, with a capital O, unlike the other
        /// keys in this class.
        /// </summary>
        [JsonProperty("OfferName")]
        public string OfferName { get; set; }

        [JsonProperty("currencySymbol")]
        public string CurrencySymbol { get; set; }

        [JsonProperty("serviceId")]
        public int ServiceId { get; set; }

        [JsonProperty("canWaive")]
        public bool CanWaive { get; set; }

        [JsonProperty("autoWaived")]
        public bool AutoWaived { get; set; }

        [JsonProperty("applicableDate")]
        //declared as string because Json comes in as "\/Date(1587990630000)\/"
        public string ApplicableDate { get; set; }
    }
}
