/*
 * SQLite row recording a migration's description and app version, keyed by an auto-incremented id.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using SQLite;

    public class MigrationHistory
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        public string AppVersion { get; set; }

        public string Description { get; set; }
    }
}
