/*
 * A contact's role as a SQLite row: Id and ContactId exist only locally, with ContactId linking to
 * AccountContact, while only the role number appears in JSON as contactRoleId.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ContactRole
    {
        [PrimaryKey, JsonIgnore]
        public string Id { get; set; }
        
        [ForeignKey(typeof(AccountContact)), JsonIgnore]
        public string ContactId { get; set; }

        [JsonProperty("contactRoleId")]
        public int RoleId { get; set; }
    }
}
