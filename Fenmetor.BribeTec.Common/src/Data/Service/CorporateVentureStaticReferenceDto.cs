/*
 * A corporate venture reference record stored in SQLite under its JSON id, with default customer
 * and membership type ids and its membership rules.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CorporateVentureStaticReferenceDto
    {
        [PrimaryKey, JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("shortName")]
        public string ShortName { get; set; }
        
        [JsonProperty("defaultCustomerTypeId")]
        public string DefaultCustomerTypeId { get; set; }
        
        [JsonProperty("defaultMembershipTypeId")]
        public string DefaultMembershipTypeId { get; set; }

        /// <summary>
        /// Memberships is loaded through SQLite-Net Extensions by matching each child's
        /// MembershipTypeId to this Id, and CascadeOperation.All carries inserts, reads and deletes
        /// through to the children.
        /// </summary>
        [OneToMany("MembershipTypeId", CascadeOperations = CascadeOperation.All),JsonProperty("memberships")]
        public IEnumerable<CorporateVentureMembershipDto> Memberships { get; set; }
    }
}
