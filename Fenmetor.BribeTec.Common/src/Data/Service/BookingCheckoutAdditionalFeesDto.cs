using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// For information about Bookings, refer to the BookingDto class.
    /// </summary>
    public class BookingCheckoutAdditionalFeesDto
    {
        /// <summary>
        /// Unique id for the booking.
        /// </summary>
        [JsonProperty("bookingId")]
        public int BookingId { get; set; }
        /// <summary>
        /// Decimal amount giving total exclusive of tax with an accuracy of two decimal places.
        /// </summary>
        [JsonProperty("totalExcludingTax")]
        public decimal TotalExcludingTax { get; set; }
        /// <summary>
        /// Decimal amount giving total of all inventories in booking product exluding tax.
        /// </summary>
        [JsonProperty("inventoryTotalExcludingTax")]
        public decimal InventoryTotalExcludingTax { get; set; }
        /// <summary>
        /// Decimal amount giving total of all additional fees in booking product exluding any tax.
        /// </summary>
        [JsonProperty("additionalFeesTotalExcludingTax")]
        public decimal AdditionalFees { get; set; }
        /// <summary>
        /// Decimal amount giving total of all telephone charge fees in booking product exluding any tax.
        /// </summary>
        [JsonProperty("telephoneChargeFees")]
        public decimal TelephoneChargeFees { get; set; }

    }
}
