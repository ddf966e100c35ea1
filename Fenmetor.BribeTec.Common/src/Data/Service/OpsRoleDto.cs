/*
 * Role record that is read from JSON and also stored as a SQLite row keyed by Id.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class OpsRoleDto
    {
        [PrimaryKey]
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// EditDate and CreateDate are non-nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("editDate")]
        public DateTime EditDate { get; set; }

        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
