using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// A membership of a customer type, cached as an SQLite child row of CustomerTypeDto, like the
    /// corporate venture memberships.
    /// </summary>
    public class CustomerTypeMembershipDto
    {
        /// <summary>
        /// SQLite assigns the key on insert; the service sends none.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The parent customer type's Id, set before the types are cached; the service does not
        /// send it.
        /// </summary>
        [JsonIgnore, ForeignKey(typeof(CustomerTypeDto))]
        public string CustomerTypeId { get; set; }
    }
}
