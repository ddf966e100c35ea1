/*
 * Job role id and description from JSON, stored in SQLite keyed by Id.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class JobRoleDto
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

    }
}
