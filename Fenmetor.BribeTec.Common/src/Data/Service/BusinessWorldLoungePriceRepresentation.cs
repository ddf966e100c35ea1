/*
 * A price as an amount excluding tax, a Currency object and a free-visit flag, mapped to
 * PascalCase JSON names.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class BusinessWorldLoungePriceRepresentation
    {
        [JsonProperty("AmountExTax")] 
        public decimal AmountExTax { get; set; }

        [JsonProperty("Currency")]
        public Currency Currency { get; set; }

        [JsonProperty("IsFreeVisit")]
        public bool IsFreeVisit { get; set; }
    }
}
