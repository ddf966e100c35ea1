/*
 * Language record read from JSON and stored in SQLite keyed by Id. It carries the name, locale
 * identifiers, two- and three-letter ISO codes, and a hex code.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class LanguageDto
    {
        [PrimaryKey,JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The LCID values are kept as strings, exactly as received.
        /// </summary>
        [JsonProperty("alternativeLCID")]
        public string AlternativeLcid { get; set; }

        [JsonProperty("textualLCID")]
        public string TextualLcid { get; set; }

        [JsonProperty("isoCode2")]
        public string IsoCode2 { get; set; }

        [JsonProperty("isoCode3")]
        public string IsoCode3 { get; set; }

        [JsonProperty("hexCode")]
        public string HexCode { get; set; }
    }
}
