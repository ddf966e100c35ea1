/*
 * A customer type stored in SQLite under its JSON id; its memberships are joined through each
 * child's CustomerTypeId, and CascadeOperation.All carries inserts, reads and deletes through to
 * them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CustomerTypeDto
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [OneToMany("CustomerTypeId", CascadeOperations = CascadeOperation.All),JsonProperty("memberships")]
        public List<CustomerTypeMembershipDto> Memberships { get; set; }
    }
}
