/*
 * A notice period, given as a decimal quantity plus a unit id, so fractional amounts are allowed.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class NoticePeriodDto
    {
        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }
        [JsonProperty("noticePeriodUnitId")]
        public int NoticePeriodUnitId { get; set; }
    }
}
