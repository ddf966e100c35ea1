/*
 * One offer applied to an order, with its total amount, whether it shows in the order, and
 * month-to-month and all-inclusive flags. OrderDto.OffersApplied holds a list of these.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class OffersAppliedDto
    {
        [JsonProperty("offerId")]
        public int OfferId { get; set; }
        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }
        [JsonProperty("isDisplayedInOrder")]
        public bool IsDisplayedInOrder { get; set; }
        [JsonProperty("isMonthToMonth")]
        public bool IsMonthToMonth { get; set; }
        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }

    }
}
