/*
 * User group stored as a SQLite row keyed by GroupId and filled from JSON.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class UserGroup
    {
        [PrimaryKey]
        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }
    }
}
