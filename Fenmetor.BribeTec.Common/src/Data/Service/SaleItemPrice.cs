/*
 * Request body asking for the price of a sale item: who it is for, where it is booked, which item,
 * how many and a unit price override.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class SaleItemPrice
    {
        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("bookingLocationNumber")]
        public string BookingLocationNumber { get; set; }

        [JsonProperty("itemId")]
        public int ItemId { get; set; }

        /// <summary>
        /// A double, so fractional quantities such as 1.5 can be sent.
        /// </summary>
        [JsonProperty("quantity")]
        public double Quantity { get; set; }

        [JsonProperty("overrideUnitPrice")]
        public decimal OverrideUnitPrice { get; set; }

        [JsonProperty("saleId")]
        public int SaleId { get; set; }
    }
}
