using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// The options of one brand, cached as the SQLite child row of its BrandStaticReferenceDto.
    /// </summary>
    public class BrandOptionDto
    {
        /// <summary>
        /// Copied from the parent brand's Id when the options are assigned, never read from JSON.
        /// One row per brand, so it is also the key that updates find the row by.
        /// </summary>
        [PrimaryKey, JsonIgnore, ForeignKey(typeof(BrandStaticReferenceDto))]
        public string BrandId { get; set; }
    }
}
