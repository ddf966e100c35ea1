using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// company currency
    /// </summary>
    public class Currency
    {
        /// <summary>
        /// identifier. 3 char currency code
        /// </summary>
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Get currency name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Get/set currency symbol
        /// </summary>
        [JsonProperty("symbol")]
        public string Symbol { get; set; }

        /// <summary>
        /// Is currency symbol before or after amount
        /// </summary>
        [JsonProperty("currencySymbolFirst")]
        public bool IsCurrencySymbolFirst { get; set; }
        
        /// <summary>
        /// Indicates if a currency has been marked as non-active
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Hypermedia endpoints
        /// </summary>
        [JsonProperty("links"),Ignore]
        public List<Link> Links { get; set; }

        /// <summary>
        /// Gets the created date for this currency
        /// </summary>
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets the last edit date for this currency
        /// </summary>
        [JsonProperty("editDate")]
        public DateTime EditDate { get; set; }
    }
}
