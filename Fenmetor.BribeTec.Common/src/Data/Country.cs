namespace Fenmetor.BribeTec.Common.Data
{
    using Newtonsoft.Json;
    using SQLite;

    /// <summary>
    /// Country class.
    /// </summary>
    public class Country
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the country iso code2.
        /// </summary>
        /// <value>The country iso code2.</value>
        [JsonProperty("countryISOCode2")]
        public string CountryIsoCode2 { get; set; }

        /// <summary>
        /// Gets or sets the country iso number.
        /// </summary>
        /// <value>The country iso number.</value>
        [JsonProperty("countryISONumber")]
        public string CountryIsoNumber { get; set; }

        /// <summary>
        /// Gets or sets the currency identifier.
        /// </summary>
        /// <value>The currency identifier.</value>
        public string CurrencyId { get; set; }

        /// <summary>
        /// Gets or sets the dialing code.
        /// </summary>
        /// <value>The dialing code.</value>
        public string DialingCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets the country iso code3.
        /// </summary>
        /// <value>The country iso code3.</value>
        [JsonIgnore]
        [Ignore]
        public string CountryIsoCode3 { get => this.Id; }

        /// <summary>
        /// Gets or sets the name of the image.
        /// </summary>
        /// <value>The name of the image.</value>
        public string ImageName { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        [SQLiteNetExtensions.Attributes.OneToOne("CountryId", CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
        public CountryOptions Options { get; set; }
    }
}
