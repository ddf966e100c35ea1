/*
 * Holds a stored payment method as exchanged in JSON. It covers card fields and also bank-mandate
 * fields such as account number, sort code and mandate date.
 */
using System;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PaymentCard
    {
        [JsonProperty("paymentCardKey")]
        public string PaymentCardKey { get; set; }

        [JsonProperty("nameOnCard")]
        public string NameOnCard { get; set; }

        [JsonProperty("validTo")]
        public string ValidTo { get; set; }

        [JsonProperty("lastFourDigits")]
        public string LastFourDigits { get; set; }

        [JsonProperty("cardTypeId")]
        public int CardTypeId { get; set; }

        [JsonProperty("isPrimaryCard")]
        public bool IsPrimaryCard { get; set; }

        [JsonProperty("bankName")]
        public string BankName { get; set; }

        /// <summary>
        /// Nullable, so a payment method sent without a mandate date deserializes to null.
        /// </summary>
        [JsonProperty("mandateDate")]
        public DateTime? MandateDate { get; set; }

        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }

        [JsonProperty("sortCode")]
        public string SortCode { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Not part of the JSON. It holds a readable card type set outside deserialization, beside
        /// the numeric CardTypeId.
        /// </summary>
        [JsonIgnore]
        public string CardType { get; set; }
    }
}
