/*
 * One commission tier price: a display name, a tier id, an optional renewal price and an
 * all-inclusive flag. Relationships hold these as CommissionTiers.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreTierPriceDto
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("commissionTierId")]
        public int CommissionTierId { get; set; }

        [JsonProperty("renewalPrice")]
        public decimal? RenewalPrice { get; set; }

        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }
    }
}
