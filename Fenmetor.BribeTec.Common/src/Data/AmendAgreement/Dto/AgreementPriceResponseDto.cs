/*
 * Holds a pricing reply: a log id, renewal and minimum prices, an error message and commission
 * tiers. Unlike the request, its JSON names are PascalCase, and CommissionTiers is read from
 * "TermsTierPricing".
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Service;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class AgreementPriceResponseDto
    {
        [JsonProperty("PricingLogId")]
        public int PricingLogId { get; set; }
        [JsonProperty("RenewalPrice")]
        public decimal RenewalPrice { get; set; }
        [JsonProperty("MinimumPrice")]
        public decimal MinimumPrice { get; set; }
        [JsonProperty("ErrorMessage")]
        public string ErrorMessage { get; set; }
        [JsonProperty("TermsTierPricing")]
        public IEnumerable<CommissionTierDto> CommissionTiers { get; set; }
    }
}
