/*
 * Full PIN assignment record as read from JSON. PinAssignment.FromDto keeps only its PIN and
 * identifiers.
 */
using System;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PinAssignmentDto
    {
        [JsonProperty("worldKeyPin")]
        public string WorldKeyPin { get; set; }

        [JsonProperty("financialAccountId")]
        public string FinancialAccountId { get; set; }

        [JsonProperty("contactAllocationId")]
        public string ContactAllocationId { get; set; }

        /// <summary>
        /// Non-nullable, so a payload without createDate leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }
        
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        
        [JsonProperty("email")]
        public string Email { get; set; }
        
        /// <summary>
        /// LocationNumber is a string here, while PriceBreakdownDto holds its location number as an
        /// int.
        /// </summary>
        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }
    }
}
