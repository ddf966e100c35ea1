using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Address class.
    /// </summary>
    public class Address
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey, AutoIncrement]
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        [JsonProperty("city")]
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the address type identifier.
        /// </summary>
        /// <value>The address type identifier.</value>
        [JsonProperty("addressTypeId")]
        public int AddressTypeId { get; set; }

        /// <summary>
        /// Gets or sets the country iso code.
        /// </summary>
        /// <value>The country iso code.</value>
        [JsonProperty("countryISOCode")]
        public string CountryIsoCode { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the post office box.
        /// </summary>
        /// <value>The post office box.</value>
        [JsonProperty("postOfficeBox")]
        public string PostOfficeBox { get; set; }

        /// <summary>
        /// Gets or sets the state or province.
        /// </summary>
        /// <value>The state or province.</value>
        [JsonProperty("stateOrProvince")]
        public string StateOrProvince { get; set; }

        /// <summary>
        /// Gets or sets the state or province identifier.
        /// </summary>
        /// <value>The state or province identifier.</value>
        [JsonProperty("stateOrProvinceId")]
        public string StateOrProvinceId { get; set; }

        /// <summary>
        /// Gets or sets the street1.
        /// </summary>
        /// <value>The street1.</value>
        [JsonProperty("street1")]
        public string Street1 { get; set; }

        /// <summary>
        /// Gets or sets the street2.
        /// </summary>
        /// <value>The street2.</value>
        [JsonProperty("street2")]
        public string Street2 { get; set; }

        /// <summary>
        /// Gets or sets the street3.
        /// </summary>
        /// <value>The street3.</value>
        [JsonProperty("street3")]
        public string Street3 { get; set; }

        /// <summary>
        /// Gets or sets the zip code.
        /// </summary>
        /// <value>The zip code.</value>
        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }
    }
}
