/*
 * A month range, minimum to maximum, together with the commission tiers offered for it, mapped
 * from camelCase JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CommissionTermDto
    {
        [JsonProperty("minTermInMonths")]
        public int MinTermInMonths { get; set; }
        
        [JsonProperty("maxTermInMonths")]
        public int MaxTermInMonths { get; set; }

        [JsonProperty("commissionTiers")]
        public IEnumerable<CommissionTierDto> CommissionTiers { get; set; }
    }
}
