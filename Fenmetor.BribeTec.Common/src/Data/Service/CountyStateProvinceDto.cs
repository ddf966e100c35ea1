/*
 * One state, county or province keyed in SQLite by its JSON id, with the country's ISO code and
 * ISO number held as strings.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CountyStateProvinceDto
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("countryISOCode")]
        public string CountryISOCode { get; set; }
        
        [JsonProperty("countryISONumber")]
        public string CountryISONumber { get; set; }
        
        [JsonProperty("stateName")]
        public string StateName { get; set; }
    }
}
