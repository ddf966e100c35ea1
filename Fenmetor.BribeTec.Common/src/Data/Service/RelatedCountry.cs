/*
 * SQLite row linking a parent country code to a child country code, filled from JSON.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class RelatedCountry
    {
        /// <summary>
        /// Assigned by SQLite on insert, so new objects hold zero until saved.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [JsonProperty("parentCountryIsoCode")]
        public string ParentCountryIsoCode { get; set; }

        [JsonProperty("childCountryIsoCode")]
        public string ChildCountryIsoCode { get; set; }
    }
}
