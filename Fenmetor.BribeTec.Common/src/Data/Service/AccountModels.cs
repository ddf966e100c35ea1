using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// Stored locally through SQLite-net; Id and AccountId are local-only keys and are never
    /// serialised.
    /// </summary>
    public class AccountContact
    {
        [PrimaryKey]
        [JsonIgnore]
        public string Id { get; set; }

        /// <summary>
        /// Links the contact row to its Account row for SQLiteNetExtensions, which uses it when
        /// loading and cascading children.
        /// </summary>
        [ForeignKey(typeof(Account))]
        [JsonIgnore]
        public string AccountId { get; set; }

        /// <summary>
        /// AccountContactId
        /// <para />Client account contact Identifier
        /// </summary>
        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        /// <summary>
        /// Contact roles for a client account.
        /// </summary>
        [JsonProperty("contactRoleId")]
        [JsonConverter(typeof(ContactRoleJsonConverter))]
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ContactRole> ContactRoles { get; set; }
    }

    /// <summary>
    /// For information about Accounts, refer to the AccountDto class.
    /// </summary>
    public class AccountDto
    {
        /// <summary>
        /// Date the account became inactive.
        /// </summary>
        [JsonProperty("accountInactiveDate")]
        public string InactiveDate;

        /// <summary>
        /// Unique identifier for the account being created.
        /// <para />If not supplied by client, the API will generate one.
        /// <para />Note: Whilst this value is supported in this version, the field is expected to be deprecated, since the ExternalReferenceIds now supports keeping other system's reference Ids
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Date account opened. The account will be created in an inactive state until this point.
        /// <para />Type: datetime
        /// <para />Format: yyyy-mm-dd
        /// </summary>
        [JsonProperty("accountOpenDate")]
        public string AccountOpenDate { get; set; }

        /// <summary>
        /// Array of account types to assign for the account. The account type will determine what products the account is is able to book.
        /// </summary>
        [JsonProperty("accountTypeIds")]
        public List<int> AccountTypeIds { get; set; }

        /// <summary>
        /// Optional description for the account.
        /// <para />Type: String
        /// <para />Format: UTF8
        /// <para />Min length: 1
        /// <para />Max length: 100
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Optional array of additional addresses for the account.
        /// </summary>
        [JsonProperty("additionalAddresses")]
        public List<Address> AdditionalAddresses { get; set; }

        /// <summary>
        /// Optional array of additional email addresses for the account.
        /// </summary>
        [JsonProperty("additionalEmails")]
        public List<Email> AdditionalEmails { get; set; }

        /// <summary>
        /// Optional array of additional phone numbers for the account.
        /// </summary>
        [JsonProperty("additionalPhones")]
        public List<Phone> AdditionalPhones { get; set; }

        /// <summary>
        /// Optional billing address. If not supplied, all communication will be sent to the main account's address.
        /// </summary>
        [JsonProperty("address")]
        public Address Address { get; set; }

        /// <summary>
        /// Optional annual revenue value of the account.
        /// </summary>
        [JsonProperty("annualRevenue")]
        public decimal AnnualRevenue { get; set; }

        /// <summary>
        /// Optional array of link objects for specified contacts to link to the account. See AccountContactDto.
        /// </summary>
        [JsonProperty("contacts")]
        public List<AccountContact> Contacts { get; set; }

        /// <summary>
        /// Optional array of currency Ids.
        /// </summary>
        [JsonProperty("currencyIds")]
        public List<string> CurrencyIds { get; set; }

        /// <summary>
        /// Optional Unique identifier for the delivery method id.
        /// <para />This is for use by Fenmetor Resource Protocol (i.e. Resource invoice report) only.
        /// </summary>
        [JsonProperty("deliveryMethodId")]
        public string DeliveryMethodId { get; set; }

        /// <summary>
        /// Optional main email address for the account.
        /// </summary>
        [JsonProperty("email")]
        public Email Email { get; set; }

        /// <summary>
        /// Unique digit location number for the location where the account was created.
        /// <para />This may be incorrectly set in some cases where account creation is performed centrally or nationally. New accounts may be created without a working HomeLocationNumber in this case.
        /// </summary>
        [JsonProperty("homeLocationNumber")]
        public string HomeLocationNumber { get; set; }

        /// <summary>
        /// Optional industry type id for the account.
        /// <para />Type: Long
        /// </summary>
        [JsonProperty("industryTypeId")]
        public int? IndustryTypeId { get; set; }

        /// <summary>
        /// Optional array of location numbers that the account can use.
        /// </summary>
        [JsonProperty("locationNumbers")]
        public List<string> LocationNumbers { get; set; }

        /// <summary>
        /// Required account name.
        /// <para />Type: String
        /// <para />Format: UTF8
        /// <para />Min Length: 1
        /// <para />Max Length: 100
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Optional unique parent account Id (if the account is a subsidiary).
        /// <para />Type: string
        /// </summary>
        [JsonProperty("parentAccountId")]
        public string ParentAccountId { get; set; }

        /// <summary>
        /// Optional main phone number for the account.
        /// </summary>
        [JsonProperty("phone")]
        public Phone Phone { get; set; }

        /// <summary>
        /// Optional array of product type Ids.
        /// </summary>
        [JsonProperty("productsTypeIds")]
        public List<int> ProductsTypeIds { get; set; }

        /// <summary>
        /// Optional array of external reference to link Fenmetor internal record.
        /// </summary>
        [JsonProperty("externalReferenceIds")]
        public List<ExternalReference> ExternalReferenceIds { get; set; }

        /// <summary>
        /// Optional array of unique vat numbers.
        /// </summary>
        [JsonProperty("vatNumbers")]
        public List<string> VatNumbers { get; set; }

        /// <summary>
        /// Optional timestamp.
        /// <para />Type: string
        /// <para />Min length: 0
        /// <para />Max length: 64
        /// </summary>
        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// Optional link which provide details via http to this resource, Default: SELF
        /// <para />For each item in the links array...
        /// </summary>
        [JsonProperty("links")]
        public List<Dictionary<string, string>> Links { get; set; }

        /// <summary>
        /// Optional boolean indicating whether the account is blocked from making bookings.
        /// </summary>
        [JsonProperty("isBlocked")]
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Optional boolean indicating whether the account is complete and ready to be used.
        /// </summary>
        [JsonProperty("isComplete")]
        public bool IsComplete { get; set; }

        /// <summary>
        /// Dictionary contains option name and bool value.
        /// </summary>
        [JsonProperty("options")]
        public Dictionary<string, object> Options { get; set; }

        /// <summary>
        /// Optional extended data for account.
        /// </summary>
        [JsonProperty("extendedData")]
        public List<ExtendedData> ExtendedData { get; set; }

        /// <summary>
        /// Audit fields from the service, kept as raw strings with no date parsing.
        /// </summary>
        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        [JsonProperty("deleteDate")]
        public string DeleteDate { get; set; }

        [JsonProperty("editDate")]
        public string EditDate { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("systemCaller")]
        public string SystemCaller { get; set; }

        [JsonProperty("originSystemCaller")]
        public string OriginSystemCaller { get; set; }

        [JsonProperty("originCreateDate")]
        public string OriginCreateDate { get; set; }

        /// <summary>
        /// Read from the external reference whose SystemName matches exactly; gives an empty string
        /// when the list is null or has no match, so callers never get null.
        /// </summary>
        [JsonIgnore]
        public string CompanyId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Company/CompanyID")?.Identifier ?? string.Empty;

        /// <summary>
        /// Defaults to false when the service omits the field.
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; } = false;
    }

    /// <summary>
    /// Wire form of an account note; AccountNote holds the same data for the app side.
    /// </summary>
    public class AccountNoteDto
    {
        /// <summary>
        /// Note unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Note details written by Care department.
        /// </summary>
        [JsonProperty("accountCare")]
        public string AccountCare { get; set; }

        /// <summary>
        /// Note details written by centre.
        /// </summary>
        [JsonProperty("accountPreference")]
        public string AccountPreference { get; set; }

        /// <summary>
        /// Associated address links.
        /// </summary>
        [JsonProperty("links")]
        public List<Link> Links { get; set; }
    }

    /// <summary>
    /// Groups an account, a contact and a product variant id for use in the app; never sent over
    /// JSON as a unit.
    /// </summary>
    public class AccountWithContact
    {
        public int ProductVariantId { get; set; }

        public Account Account { get; set; }

        public Contact Contact { get; set; }
    }
}
