/*
 * Describes a request to email a booking's renewal price: booking, account, contact, location,
 * renewal end date, recipient, comment and external reference ids, each mapped to a camelCase JSON
 * key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class RenewalPriceEmailRequestDto
    {
        /// <summary>
        /// Numeric here, while the auto-renewal price update DTO sends booking ids as strings.
        /// </summary>
        [JsonProperty("bookingId")]
        public int BookingId { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        
        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }
        
        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("renewalEndDate")]
        public DateTime RenewalEndDate { get; set; }

        [JsonProperty("recipientEmail")]
        public string RecipientEmail { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReferenceId> ExternalReferenceIds { get; set; }
    }
}
