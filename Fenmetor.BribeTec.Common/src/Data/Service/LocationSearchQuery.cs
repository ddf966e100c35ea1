/*
 * Location search criteria written under the JSON keys shown. It filters by location numbers,
 * coordinates, free text, country, operations-centre flag or closing date, with paging and
 * ordering.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class LocationSearchQuery
    {
        /// <summary>
        /// Serialised under the key ids.
        /// </summary>
        [JsonProperty("ids")]
        public IEnumerable<int> LocationNumbers { get; set; }

        /// <summary>
        /// Nullable, so an unset coordinate is written as null rather than 0 under Json.NET's
        /// default settings.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("fullTextSearch")]
        public string FullTextSearch { get; set; }

        /// <summary>
        /// A non-nullable int with no initial value, so an unset page size or page is sent as 0.
        /// </summary>
        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("searchFields")]
        public string SearchFields { get; set; }

        [JsonProperty("countryISOCode")]
        public string CountryIsoCode { get; set; }

        [JsonProperty("isOpsCentre")]
        public bool IsOpsCentre { get; set; }

        [JsonProperty("dateClosed")]
        public string DateClosed { get; set; }

        [JsonProperty("orderBy")]
        public string OrderBy { get; set; }
    }
}
