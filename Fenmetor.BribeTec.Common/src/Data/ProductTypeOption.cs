/*
 * Stores a product type's long-term flag in its own SQLite row, keyed by the owning
 * ProductTypeStaticReference id.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    public class ProductTypeOption
    {
        #region Properties

        /// <summary>
        /// Absent from JSON; ProductTypeStaticReference.Options fills it on assignment.
        /// </summary>
        [PrimaryKey]
        [ForeignKey(typeof(ProductTypeStaticReference))]
        [JsonIgnore]
        public string ProductTypeId { get; set; }

        [JsonProperty("isLongTerm")]
        public bool IsLongTerm { get; set; }

        #endregion
    }
}
