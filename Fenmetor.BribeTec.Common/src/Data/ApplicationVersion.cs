/*
 * SQLite row that stores an application version string under an auto-incremented integer id.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using SQLite;

    public class ApplicationVersion
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        public string Version { get; set; }
    }
}
