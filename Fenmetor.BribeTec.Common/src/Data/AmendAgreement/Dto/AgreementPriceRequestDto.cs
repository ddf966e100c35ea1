/*
 * Carries a pricing request for an agreement change, pairing each previous value with its new one:
 * location, inventory, product type, start and end dates, and the month-to-month and all-inclusive
 * flags. The receiver can then compare the old and new states of the agreement. Newtonsoft.Json
 * maps each property to the camelCase name in its attribute.
 */
using Newtonsoft.Json;
using System;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class AgreementPriceRequestDto
    {
        [JsonProperty("previousLocationNumber")]
        public int PreviousLocationNumber { get; set; }
        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }
        [JsonProperty("agreementSaleTypeId")]
        public int AgreementSaleTypeId { get; set; }
        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        [JsonProperty("bookingId")]
        public string BookingId { get; set; }
        [JsonProperty("previousInventoryId")]
        public int PreviousInventoryId { get; set; }
        [JsonProperty("inventoryId")]
        public int InventoryId { get; set; }
        [JsonProperty("previousProductTypeId")]
        public int PreviousProductTypeId { get; set; }
        [JsonProperty("productTypeId")]
        public int ProductTypeId { get; set; }
        /// <summary>
        /// The dates are non-nullable DateTime, so a date missing from the JSON reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("previousEndDate")]
        public DateTime PreviousEndDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("previousStartDate")]
        public DateTime PreviousStartDate { get; set; }
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }
        [JsonProperty("requestSource")]
        public string RequestSource { get; set; }
        [JsonProperty("previousIsMonthToMonth")]
        public bool PreviousIsMonthToMonth { get; set; }
        [JsonProperty("isMonthToMonth")]
        public bool IsMonthToMonth { get; set; }
        [JsonProperty("previousIsAllInclusive")]
        public bool PreviousIsAllInclusive { get; set; }
        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so a request can be sent with no pricing log id. By
        /// default Newtonsoft writes it as null in that case.
        /// </summary>
        [JsonProperty("pricingLogId")]
        public int? PricingLogId { get; set; }
    }
}
