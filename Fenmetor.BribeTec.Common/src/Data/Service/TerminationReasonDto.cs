/*
 * Termination reason read from JSON, with the product types it applies to, its category and group
 * ids, and a dictionary of named true/false options.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class TerminationReasonDto
    {
        /// <summary>
        /// Items are untyped objects, so their shape is not checked during deserialization.
        /// </summary>
        [JsonProperty("extendedData")]
        public IEnumerable<object> ExtendedData { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("productTypeIds")]
        public IEnumerable<int> ProductTypeIds { get; set; }

        [JsonProperty("categoryId")]
        public int CategoryId { get; set; }

        [JsonProperty("categoryGroupId")]
        public int CategoryGroupId { get; set; }

        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Looked up by name. Nothing here supplies a default for a missing key, so readers must
        /// check with ContainsKey or TryGetValue.
        /// </summary>
        [JsonProperty("options")]
        public Dictionary<string, bool> Options { get; set; }
    }
}
