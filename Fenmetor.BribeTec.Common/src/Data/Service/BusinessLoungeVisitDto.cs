/*
 * JSON shapes for a lounge visit: a set of boolean option flags and the visit record itself, whose
 * fields map onto camelCase JSON names through JsonProperty. Neither class holds logic; Newtonsoft
 * reads and writes them as they stand.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// Each flag is a plain bool, so a flag missing from the JSON reads as false rather than as
    /// unknown.
    /// </summary>
    public class Options
    {
        [JsonProperty("isDirectCustomerSale")]
        public bool IsDirectCustomerSale { get; set; }

        [JsonProperty("isAllowedInShortNotice")]
        public bool IsAllowedInShortNotice { get; set; }

        [JsonProperty("canCreditInRZone")]
        public bool CanCreditInRZone { get; set; }

        [JsonProperty("isDiscountable")]
        public bool IsDiscountable { get; set; }

        [JsonProperty("showDirectSaleInStaff")]
        public bool ShowDirectSaleInStaff { get; set; }

        [JsonProperty("isOneOff")] 
        public bool IsOneOff
        {
            get;
            set;
        }
        
        [JsonProperty("isRecurring")]
        public bool IsRecurring { get; set; }
    }
    public class BusinessLoungeVisitDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }
        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// CheckInDate is a non-nullable DateTime while CheckOutDate is nullable, so only the
        /// check-out can be absent; a missing check-in deserializes as DateTime.MinValue.
        /// </summary>
        [JsonProperty("checkInDate")]
        public DateTime CheckInDate { get; set; }
        [JsonProperty("checkOutDate")]
        public DateTime? CheckOutDate { get; set; }
        [JsonProperty("numberOfVisitors")]
        public int NumberOfVisitors { get; set; }
        [JsonProperty("hasVariablePrice")]
        public bool HasVariablePrice { get; set; }
        /// <summary>
        /// VariablePrice is a plain decimal that reads as 0 when absent; HasVariablePrice is a
        /// separate flag carried beside it.
        /// </summary>
        [JsonProperty("variablePrice")]
        public decimal VariablePrice { get; set; }
        [JsonProperty("userId")]
        public int UserId { get; set; }
        
        [JsonProperty("extendedData")]
        public List<ExtendedData> ExtendedData { get; set; }
    }

}
