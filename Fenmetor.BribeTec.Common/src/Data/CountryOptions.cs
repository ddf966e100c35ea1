namespace Fenmetor.BribeTec.Common.Data
{
    using Newtonsoft.Json;
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// CountryOptions.
    /// </summary>
    [JsonObject("Country")]
    public class CountryOptions
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [AutoIncrement]
        [PrimaryKey]
        [JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the country identifier.
        /// </summary>
        /// <value>The country identifier.</value>
        [JsonIgnore]
        [ForeignKey(typeof(Country))]
        public string CountryId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is post code mandatory.
        /// </summary>
        /// <value><c>true</c> if this instance is post code mandatory; otherwise, <c>false</c>.</value>
        [JsonProperty("isPostCodeMandatory")]
        public bool IsPostCodeMandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is state mandatory.
        /// </summary>
        /// <value><c>true</c> if this instance is state mandatory; otherwise, <c>false</c>.</value>
        [JsonProperty("isStateMandatory")]
        public bool IsStateMandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can book online.
        /// </summary>
        /// <value><c>true</c> if this instance can book online; otherwise, <c>false</c>.</value>
        [JsonProperty("canBookOnline")]
        public bool CanBookOnline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is statement of account enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is statement of account enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("isStatementOfAccountEnabled")]
        public bool IsStatementOfAccountEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is customer account management enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is customer account management enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("isCustomerAccountManagementEnabled")]
        public bool IsCustomerAccountManagementEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is transaction history enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is transaction history enabled; otherwise, <c>false</c>.</value>
        [JsonProperty("isTransactionHistoryEnabled")]
        public bool IsTransactionHistoryEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is mandatory local invoice language.
        /// </summary>
        /// <value><c>true</c> if this instance is mandatory local invoice language; otherwise, <c>false</c>.</value>
        [JsonProperty("isMandatoryLocalInvoiceLanguage")]
        public bool IsMandatoryLocalInvoiceLanguage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [reissue invoices].
        /// </summary>
        /// <value><c>true</c> if [reissue invoices]; otherwise, <c>false</c>.</value>
        [JsonProperty("reissueInvoices")]
        public bool ReissueInvoices { get; set; }
    }
}
