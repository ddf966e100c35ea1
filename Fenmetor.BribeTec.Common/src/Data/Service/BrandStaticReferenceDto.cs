/*
 * Holds a brand's id, description and options as an SQLite row and a JSON object; setting Options
 * stamps this brand's Id onto them, which fills the BrandId key of the one-to-one link.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class BrandStaticReferenceDto
    {
        private BrandOptionDto _options;

        /// <summary>
        /// Unique identifier of the brand.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Description of the brand.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Brand options
        /// </summary>
        [OneToOne("BrandId", null)]
        [JsonProperty("options")]
        public BrandOptionDto Options
        {
            get => _options;
            set
            {
                _options = value;
                if (value != null)
                {
                    // Copies Id at the moment of assignment, so if Id is set afterwards the
                    // options keep the earlier value.
                    value.BrandId = Id;
                }
            } }
    }
}
