using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// A service sale as the Sales API reads and writes it. Dates are strings: the service's own
    /// text on reads, the ServiceDateFormat text on writes.
    /// </summary>
    public class SaleItemDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("serviceCategoryId")]
        public string ServiceCategoryId { get; set; }

        [JsonProperty("serviceCategoryName")]
        public string ServiceCategoryName { get; set; }

        [JsonProperty("serviceId")]
        public int ServiceId { get; set; }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("serviceVersion")]
        public int ServiceVersion { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        /// <summary>
        /// Hours and minutes of a one-off delivery, e.g. "09:05".
        /// </summary>
        [JsonProperty("deliveryTime")]
        public string DeliveryTime { get; set; }

        [JsonProperty("isRecurring")]
        public bool IsRecurring { get; set; }

        /// <summary>
        /// The booking's inventory sale id; 0 or less when the sale has no booking.
        /// </summary>
        [JsonProperty("bookingId")]
        public int BookingId { get; set; }

        [JsonProperty("bookingLocationNumber")]
        public int BookingLocationNumber { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        [JsonProperty("unitPriceExTax")]
        public decimal UnitPriceExTax { get; set; }

        [JsonProperty("totalPriceExTax")]
        public decimal TotalPriceExTax { get; set; }

        [JsonProperty("priceId")]
        public int PriceId { get; set; }

        [JsonProperty("priceVersion")]
        public int PriceVersion { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        [JsonProperty("version")]
        public DataVersion Version { get; set; }

        [JsonProperty("forwardCharges")]
        public IEnumerable<ForwardChargeDto> ForwardCharges { get; set; }

        [JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }

        [JsonProperty("options")]
        public SaleItemOptionsDto Options { get; set; }
    }

    /// <summary>
    /// What staff may do with a sale; a missing flag reads as false.
    /// </summary>
    public class SaleItemOptionsDto
    {
        [JsonProperty("canDelete")]
        public bool CanDelete { get; set; }

        [JsonProperty("canEdit")]
        public bool CanEdit { get; set; }

        [JsonProperty("isInventoryFee")]
        public bool IsInventoryFee { get; set; }
    }
}
