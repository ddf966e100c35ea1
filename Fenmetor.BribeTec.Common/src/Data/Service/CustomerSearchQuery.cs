/*
 * Request and response shapes for a paged customer search: a query with paging, field selection,
 * ordering, highlighting, a filter string and facets, and result wrappers that pair a relevance
 * score with a document. CustomerSearchQueryResult routes each document through
 * CustomerSearchResultConverter, while the generic AzureSearchQueryResult deserializes documents
 * straight into TEntity and also carries the total count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class CustomerSearchQuery
    {
        /// <summary>
        /// Page and PageSize are nullable, so null stays distinct from an explicit 0.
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


        [JsonProperty("facets")]
        public IEnumerable<string> Facets { get; set; }
    }

    public class CustomerSearchQueryResult
    {
        [JsonProperty("results")]
        public List<Result> Results { get; set; }

        public class Result
        {
            [JsonProperty("score")]
            public float Score { get; set; }

            [JsonProperty("document"), JsonConverter(typeof(CustomerSearchResultConverter))]
            public CustomerSearchResult Document { get; set; }
        }
    }

    public class AzureSearchQueryResult<TEntity> where TEntity : new()
    {
        [JsonProperty("results")]
        public List<AzureSearchResultItem<TEntity>> Results { get; set; }

        [JsonProperty("@odata.count")]
        public int? Odata_Count { get; set; }
    }

    /// <summary>
    /// TEntity needs a parameterless constructor, matching the same constraint on
    /// AzureSearchQueryResult.
    /// </summary>
    public class AzureSearchResultItem<TEntity> where TEntity : new()
    {
        [JsonProperty("score")]
        public float Score { get; set; }

        [JsonProperty("document")]
        public TEntity Document { get; set; }
    }
}
