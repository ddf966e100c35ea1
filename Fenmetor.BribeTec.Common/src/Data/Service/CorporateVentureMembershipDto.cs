/*
 * One membership rule row belonging to a corporate venture reference, with flags for which
 * location kinds it applies to.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CorporateVentureMembershipDto
    {
        [JsonIgnore]
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        
        /// <summary>
        /// MembershipTypeId is the foreign key that CorporateVentureStaticReferenceDto.Memberships
        /// joins on, matching that reference's Id.
        /// </summary>
        [JsonProperty("membershipTypeId"),ForeignKey(typeof(CorporateVentureStaticReferenceDto))]
        public string MembershipTypeId { get; set; }
        
        [JsonProperty("appliesToNonOpsLocation")]
        public bool AppliesToNonOpsLocation { get; set; }
        
        [JsonProperty("appliesToOpsLocation")]
        public bool AppliesToOpsLocation { get; set; }
        
        [JsonProperty("appliesToQuickClient")]
        public bool AppliesToQuickClient { get; set; }
        
    }
}
