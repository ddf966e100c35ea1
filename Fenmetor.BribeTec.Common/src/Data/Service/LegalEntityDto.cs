/*
 * Legal entity id and name from JSON, stored in SQLite keyed by Id.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class LegalEntityDto
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

    }
}
