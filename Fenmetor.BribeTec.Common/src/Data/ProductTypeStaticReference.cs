/*
 * Stores a product type read from JSON as a SQLite row with a one-to-one ProductTypeOption, linked
 * by ProductTypeId.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    public class ProductTypeStaticReference
    {
        #region Properties

        [PrimaryKey]
        [JsonProperty("id")]
        public string Id { get; set; }


        /// <summary>
        /// The JSON "description" field lands in Status.
        /// </summary>
        [JsonProperty("description")]
        public string Status { get; set; }

        private ProductTypeOption _options;
        [JsonProperty("options")]
        [OneToOne(foreignKey: "ProductTypeId")]
        public ProductTypeOption Options
        {
            get => _options;
            // Copies the current Id into the option at assignment. If Id is set afterwards, for
            // example when JSON lists "options" before "id", the option keeps the earlier value.
            set
            {
                _options = value;
                if (value != null)
                {
                    value.ProductTypeId = Id;
                }
            }
        }

        #endregion
    }
}
