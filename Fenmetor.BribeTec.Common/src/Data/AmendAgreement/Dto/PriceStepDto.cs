/*
 * One price step: an amount tied to a start and an end date. InventoryInstanceDto.PriceSteps holds
 * a list of these.
 */
using Newtonsoft.Json;
using System;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class PriceStepDto
    {
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

    }
}
