/*
 * Service category read from JSON, together with its links.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ServiceCategory
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty("links")]
        public List<Link> Links { get; set; }

        /// <summary>
        /// Left out of JSON, so it stays zero after deserialization until other code sets it.
        /// </summary>
        [JsonIgnore]
        public decimal CategoryAmount { get; set; }
    }
}
