using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// For information about CheckIn details in Business Lounge, refer to this class.
    /// </summary>
    public class BusinessLoungeCheckInDto
    {
        /// <summary>
        /// Location Number.
        /// </summary>
        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }
        /// <summary>
        /// Account ID.
        /// </summary>
        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        /// <summary>
        /// Contact ID.
        /// </summary>
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        /// <summary>
        /// Email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// CheckIn Date.
        /// </summary>
        [JsonProperty("checkInDate")]
        public DateTime CheckInDate { get; set; }
        /// <summary>
        /// CheckOut Date.
        /// </summary>
        [JsonProperty("checkOutDate")]
        public DateTime? CheckOutDate { get; set; }
        /// <summary>
        /// No. of Visitors.
        /// </summary>
        [JsonProperty("numberOfVisitors")]
        public int NumberOfVisitors { get; set; }
        /// <summary>
        /// Has Variable Price.
        /// </summary>
        [JsonProperty("hasVariablePrice")]
        public bool HasVariablePrice { get; set; }
        /// <summary>
        /// Variable Price.
        /// </summary>
        [JsonProperty("variablePrice")]
        public decimal VariablePrice { get; set; }
        /// <summary>
        /// UserId.
        /// </summary>
        [JsonProperty("userId")]
        public int UserId { get; set; }
        /// <summary>
        /// Extended Data.
        /// </summary>
        [JsonProperty("extendedData")]
        public List<ExtendedData> ExtendedData { get; set; }
    }
}
