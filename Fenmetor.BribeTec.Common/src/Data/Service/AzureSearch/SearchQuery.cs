/*
 * Carries the parameters of one search request as a JSON body, with each property mapped by
 * Newtonsoft.Json to a camel-case key. Only SearchMode is marked to drop out when null. Every
 * other unset property is written as null unless the serializer settings drop nulls.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service.AzureSearch
{
    public class SearchQuery
    {
        /// <summary>
        /// Nullable, so an unset page can be told apart from page zero. The same holds for
        /// PageSize, Skip and Top.
        /// </summary>
        [JsonProperty("page")]
        public int? Page { get; set; }

        [JsonProperty("pageSize")]
        public int? PageSize { get; set; }

        [JsonProperty("select")]
        public IEnumerable<string> Select { get; set; }

        [JsonProperty("searchFields")]
        public IEnumerable<string> SearchFields { get; set; }

        [JsonProperty("orderBy")]
        public IEnumerable<string> OrderBy { get; set; }

        [JsonProperty("highlightPreTag")]
        public IEnumerable<string> HighlightPreTag { get; set; }

        [JsonProperty("highlightPostTag")]
        public IEnumerable<string> HighlightPostTag { get; set; }

        [JsonProperty("highlightFields")]
        public IEnumerable<string> HighlightFields { get; set; }

        [JsonProperty("filter")]
        public string Filter { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, an unset mode leaves the searchMode key out of the body
        /// entirely rather than sending an explicit null.
        /// </summary>
        [JsonProperty("searchMode", NullValueHandling = NullValueHandling.Ignore)]
        public string SearchMode { get; set; } // 'any' or 'all'

        [JsonProperty("facets")]
        public IEnumerable<string> Facets { get; set; }

        [JsonProperty("search")]
        public string Search { get; set; }

        [JsonProperty("skip")]
        public int? Skip { get; set; }

        [JsonProperty("top")]
        public int? Top { get; set; }
    }
}
