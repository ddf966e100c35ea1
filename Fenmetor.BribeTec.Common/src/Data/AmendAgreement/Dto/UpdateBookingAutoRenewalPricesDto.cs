/*
 * Wraps a batch of booking-and-amount pairs for auto-renewal prices, serialized as one
 * bookingRenewalPrices array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class UpdateBookingAutoRenewalPricesDto
    {
        [JsonProperty("bookingRenewalPrices")]
        public IEnumerable<UpdateBookingAutoRenewalPriceDto> BookingRenewalPrices { get; set; }
    }

    public class UpdateBookingAutoRenewalPriceDto
    {
        /// <summary>
        /// A string id, unlike the int BookingId in the other request DTOs.
        /// </summary>
        [JsonProperty("bookingId")]
        public string BookingId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
