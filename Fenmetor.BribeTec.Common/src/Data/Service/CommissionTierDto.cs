using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// This class is used to get the commission tiers for the allocations creation
    /// </summary>
    public class CommissionTierDto
    {
        /// <summary>
        /// Id, will be sent when creating allocations
        /// </summary>
        [JsonProperty("commissionTierId")]
        public int CommissionTierId { get; set; }
        
        /// <summary>
        /// Tier's name
        /// </summary>
        [JsonProperty("commissionTierName")]
        public string CommissionTierName { get; set; }
        
        /// <summary>
        /// Minimum tier term in months
        /// </summary>
        [JsonProperty("minimumTermInMonths")]
        public int MinimumTermInMonths { get; set; }
        
        /// <summary>
        /// Maximum tier term in months
        /// </summary>
        [JsonProperty("maximumTermInMonths")]
        public int MaximumTermInMonths { get; set; }
        
        /// <summary>
        /// Tier renewal price
        /// </summary>
        [JsonProperty("renewalPrice")]
        public decimal RenewalPrice { get; set; }
        
        /// <summary>
        /// Pricing Log Id, will be used later to get the fees
        /// </summary>
        [JsonProperty("pricingLogId")]
        public int PricingLogId { get; set; }
        
        /// <summary>
        /// Is tier all inclusive
        /// </summary>
        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }
    }

}
