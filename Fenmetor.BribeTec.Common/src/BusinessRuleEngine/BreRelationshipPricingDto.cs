/*
 * Carries a relationship's pricing as text: unit type, formatting, currency id, unit price and
 * total price. The prices stay strings, unlike the decimal? price fields on BreRelationshipDto.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreRelationshipPricingDto
    {
        [JsonProperty("unitType")]
        public string UnitType { get; set; }

        [JsonProperty("formatting")]
        public string Formatting { get; set; }

        [JsonProperty("currencyId")]
        public string CurrencyId { get; set; }

        [JsonProperty("unitPrice")]
        public string UnitPrice { get; set; }

        [JsonProperty("totalPrice")]
        public string TotalPrice { get; set; }
    }
}
