/*
 * SQLite table row for a named module, tied to a UserInfo row through UserId by
 * SQLiteNetExtensions.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class Module
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        [ForeignKey(typeof(UserInfo))]
        public string UserId { get; set; }
    }
}
