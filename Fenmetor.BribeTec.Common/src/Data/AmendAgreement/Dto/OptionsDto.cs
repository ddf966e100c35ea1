/*
 * Order-level switches sent in OrderDto.Options: create an order activity, month-to-month,
 * all-inclusive and manual renewal. Any flag missing from the JSON reads as false.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class OptionsDto
    {
        [JsonProperty("createOrderActivity")]
        public bool CreateOrderActivity { get; set; }
        [JsonProperty("isMonthToMonth")]
        public bool IsMonthToMonth { get; set; }
        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }
        [JsonProperty("isManualRenewal")]
        public bool IsManualRenewal { get; set; }
    }
}
