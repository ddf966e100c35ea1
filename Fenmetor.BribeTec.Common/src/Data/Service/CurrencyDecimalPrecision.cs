/*
 * A currency id paired with extended data, from which DecimalPrecision reads the
 * "currencyDecimalPrecision" entry's value as a string.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CurrencyDecimalPrecision
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("extendedData")]
        public IEnumerable<ExtendedData> ExtendedData { get; set; }

        /// <summary>
        /// Returns an empty string, not null, when ExtendedData is null or has no such key; parsing
        /// it to a number is left to callers.
        /// </summary>
        [JsonIgnore]
        public string DecimalPrecision => ExtendedData?.FirstOrDefault(x => x.Key == "currencyDecimalPrecision")?.Value ?? string.Empty;
    }
}
