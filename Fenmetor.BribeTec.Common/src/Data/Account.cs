using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Common;
using Fenmetor.BribeTec.Common.Data.Service;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Account class.
    /// </summary>
    public class Account : IContextObject
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [PrimaryKey]
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the account inactive date.
        /// </summary>
        /// <value>The account inactive date.</value>
        [JsonProperty("accountInactiveDate")]
        public string AccountInactiveDate;

        /// <summary>
        /// Gets or sets the account open date.
        /// </summary>
        /// <value>The account open date.</value>
        [JsonProperty("accountOpenDate")]
        public string AccountOpenDate { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the home location number.
        /// </summary>
        /// <value>The home location number.</value>
        [JsonProperty("homeLocationNumber")]
        public string HomeLocationNumber { get; set; }

        /// <summary>
        /// Gets or sets the additional addresses.
        /// </summary>
        /// <value>The additional addresses.</value>
        [Ignore]
        [JsonProperty("additionalAddresses")]
        public List<Address> AdditionalAddresses { get; set; }

        /// <summary>
        /// Gets or sets the additional emails.
        /// </summary>
        /// <value>The additional emails.</value>
        [Ignore]
        [JsonProperty("additionalEmails")]
        public List<Email> AdditionalEmails { get; set; }

        /// <summary>
        /// Gets or sets the additional phones.
        /// </summary>
        /// <value>The additional phones.</value>
        [Ignore]
        [JsonProperty("additionalPhones")]
        public List<Phone> AdditionalPhones { get; set; }

        /// <summary>
        /// Gets or sets the address identifier.
        /// </summary>
        /// <value>The address identifier.</value>
        [ForeignKey(typeof(Address))]
        [JsonIgnore]
        public int AddressId { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("address")]
        public Address Address { get; set; }

        /// <summary>
        /// Gets or sets the annual revenue.
        /// </summary>
        /// <value>The annual revenue.</value>
        [JsonProperty("annualRevenue")]
        public decimal AnnualRevenue { get; set; }

        /// <summary>
        /// Default is false.
        /// </summary>
        /// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; } = false;
               

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the industry type identifier.
        /// </summary>
        /// <value>The industry type identifier.</value>
        [JsonProperty("industryTypeId")]
        public int? IndustryTypeId { get; set; }

        /// <summary>
        /// Gets the formatted description.
        /// </summary>
        /// <value>The formatted description.</value>
        [JsonIgnore]
        public string FormattedDescription
        {
            get
            {
                StringBuilder formattedDescription = new StringBuilder();

                if (this.Address != null)
                {
                    // The format gives "City, Street1", e.g. "Leeds, 1 High Street". A null part
                    // leaves its slot empty but keeps the ", " separator.
                    formattedDescription.AppendFormat("{0}, {1}", Address.City, Address.Street1);
                }

                // The result is an empty string, never null, when there is no address.
                return formattedDescription.ToString();
            }
        }

        /// <summary>
        /// Gets the location number.
        /// </summary>
        /// <value>The location number.</value>
        [JsonIgnore]
        public string LocationNumber
        {
            get
            {
                // This is a read-only alias of HomeLocationNumber, so both always agree.
                return this.HomeLocationNumber;
            }
        }

        /// <summary>
        /// Gets or sets the location numbers.
        /// </summary>
        /// <value>The location numbers.</value>
        [Ignore]
        [JsonProperty("locationNumbers")]
        public List<string> LocationNumbers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [selected customer].
        /// </summary>
        /// <value><c>true</c> if [selected customer]; otherwise, <c>false</c>.</value>
        public bool SelectedCustomer { get; set; }

        /// <summary>
        /// Gets or sets the contacts.
        /// </summary>
        /// <value>The contacts.</value>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("contacts")]
        public List<AccountContact> Contacts { get; set; }

        /// <summary>
        /// Gets or sets the currency ids.
        /// </summary>
        /// <value>The currency ids.</value>
        [Ignore]
        [JsonProperty("currencyIds")]
        public List<string> CurrencyIds { get; set; }

        /// <summary>
        /// Gets or sets the email object.
        /// </summary>
        /// <value>The email object.</value>
        [Ignore]
        [JsonProperty("email")]
        public Email EmailObject { get; set; }

        /// <summary>
        /// Gets or sets the delivery method identifier.
        /// </summary>
        /// <value>The delivery method identifier.</value>
        [JsonProperty("deliveryMethodId")]
        public string DeliveryMethodId { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        [JsonIgnore]
        public string Email
        {
            // The getter returns null when no email object exists.
            get { return this.EmailObject?.EmailValue; }
            set 
            {
                // Setting a value with no existing object creates one typed Personal, even when
                // the value is null.
                if (this.EmailObject == null)
                {
                    this.EmailObject = new Email
                    {
                        EmailTypeId = (int)EmailType.Personal,
                        EmailValue = value
                    };
                }
                else
                {
                    this.EmailObject.EmailValue = value;
                }
                
            }
        }

        /// <summary>
        /// Gets or sets the phone object.
        /// </summary>
        /// <value>The phone object.</value>
        [Ignore]
        [JsonProperty("phone")]
        public Phone PhoneObject { get; set; }

        /// <summary>
        /// Gets or sets the phone.
        /// </summary>
        /// <value>The phone.</value>
        [JsonIgnore]
        public string Phone
        {
            get { return this.PhoneObject?.Number; }
            set
            {
                // Setting a value with no existing object creates one typed Mobile, even when the
                // value is null.
                if (this.PhoneObject == null)
                {
                    this.PhoneObject = new Phone
                    {
                        Number = value,
                        PhoneTypeId = (int)PhoneType.Mobile
                    };
                }
                else
                {
                    this.PhoneObject.Number = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsActive object.
        /// </summary>
        /// <value>The IsActive object.</value>
        [JsonIgnore]
        public object IsActive
        {
            get
            {
                // The result is null when Options is null or has no "isActive" key. Otherwise it
                // is whatever object the JSON deserializer stored, not necessarily a bool.
                object isActive = null;
                if (this.Options != null)
                {
                    this.Options.TryGetValue("isActive", out isActive);
                }
                return isActive;
            }
        }

        /// <summary>
        /// Gets or sets the product type ids.
        /// </summary>
        /// <value>The product type ids.</value>
        [Ignore]
        [JsonProperty("productsTypeIds")]
        public List<int> ProductsTypeIds { get; set; }

        /// <summary>
        /// Gets or sets the account type ids.
        /// </summary>
        /// <value>The account type ids.</value>      
        [Ignore]
        [JsonProperty("accountTypeIds")]
        public List<int> AccountTypeIds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is blocked.
        /// </summary>
        /// <value><c>true</c> if this instance is blocked; otherwise, <c>false</c>.</value>
        [JsonProperty("isBlocked")]
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Gets or sets the titan company identifier.
        /// </summary>
        /// <value>The titan company identifier.</value>
        [JsonIgnore]
        public string TitanCompanyId { get; set; }

        /// <summary>
        /// Gets or sets the parent account id.
        /// </summary>
        /// <value>The parent account id.</value>
        [JsonProperty("parentAccountId")]
        public string ParentAccountId { get; set; }

        /// <summary>
        /// Gets or sets the extended data.
        /// </summary>
        /// <value>The extended data.</value>
        [Ignore]
        [JsonProperty("extendedData")]
        public IEnumerable<ExtendedData> ExtendedData { get; set; }

        /// <summary>
        /// Gets or sets the external references.
        /// </summary>
        /// <value>The external references.</value>
        [Ignore]
        [JsonProperty("externalReferences")]
        public IEnumerable<ExternalReference> ExternalReferences { get; set; }

        /// <summary>
        /// Gets or sets the vat numbers.
        /// </summary>
        /// <value>The vat numbers.</value>
        [Ignore]
        [JsonProperty("vatNumbers")]
        public IEnumerable<string> VatNumbers { get; set; }

        /// <summary>
        /// Options exists only in JSON. It is not stored in the local database, so it is lost on a
        /// database round trip.
        /// </summary>
        [Ignore]
        [JsonProperty("options")]
        public Dictionary<string, object> Options { get; set; }

        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// Links exists only in JSON and is not stored locally.
        /// </summary>
        [Ignore]        
        [JsonProperty("links")]
        public List<Dictionary<string, string>> Links { get; set; }

        [JsonProperty("isComplete")]
        public bool IsComplete { get; set; }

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
        /// CountryName is not stored in the database. With no JsonProperty or JsonIgnore, it is
        /// serialized under its member name.
        /// </summary>
        [Ignore]
        public string CountryName { get; set; }

        /// <summary>
        /// Froms the dto.
        /// </summary>
        /// <param name="dtoAccount">The dto account.</param>
        /// <returns>Account.</returns>
        public static Account FromDto(AccountDto dtoAccount)
        {
            // A null DTO yields a null account rather than an empty one.
            if (dtoAccount == null)
            {
                return null;
            }

            // EmailObject is assigned before the Email setter so the setter updates the DTO's
            // email instead of creating a new one. When the DTO has no email, the setter on the
            // next line creates a Personal email with a null value, so EmailObject is never null
            // after this method.
            Account account = new Account { EmailObject = dtoAccount.Email };
            account.Email = dtoAccount.Email?.EmailValue;
            account.AccountTypeIds = dtoAccount.AccountTypeIds;
            account.Address = dtoAccount.Address;
            account.Contacts = dtoAccount.Contacts;
            account.HomeLocationNumber = dtoAccount.HomeLocationNumber;
            account.Id = dtoAccount.Id;
            account.Name = dtoAccount.Name;
            account.Description = dtoAccount.Description;
            // The order differs from the email case. When the DTO has no phone, this setter
            // creates a Mobile phone with a null number, but the next line overwrites it with
            // null. PhoneObject therefore mirrors the DTO's phone exactly, including null.
            account.Phone = dtoAccount.Phone?.Number;
            account.PhoneObject = dtoAccount.Phone;
            account.ProductsTypeIds = dtoAccount.ProductsTypeIds;
            // TitanCompanyId is JsonIgnore, so it is only filled here. It takes the first external
            // reference whose SystemName matches exactly, and is null when the list is null or has
            // no match.
            account.TitanCompanyId = dtoAccount.ExternalReferenceIds?.FirstOrDefault(e => e?.SystemName == "Titan/Company/CompanyID")?.Identifier;
            account.ExtendedData = dtoAccount.ExtendedData;
            account.ExternalReferences = dtoAccount.ExternalReferenceIds;
            account.VatNumbers = dtoAccount.VatNumbers;
            account.TimeStamp = dtoAccount.TimeStamp;

            account.AccountInactiveDate = dtoAccount.InactiveDate;
            account.AccountOpenDate = dtoAccount.AccountOpenDate;
            account.AdditionalAddresses = dtoAccount.AdditionalAddresses;
            account.AdditionalEmails = dtoAccount.AdditionalEmails;
            account.AdditionalPhones = dtoAccount.AdditionalPhones;
            account.AnnualRevenue = dtoAccount.AnnualRevenue;
            account.CurrencyIds = dtoAccount.CurrencyIds;
            account.DeliveryMethodId = dtoAccount.DeliveryMethodId;
            account.IndustryTypeId = dtoAccount.IndustryTypeId;
            account.IsDeleted = dtoAccount.IsDeleted;
            account.LocationNumbers = dtoAccount.LocationNumbers;
            account.ParentAccountId = dtoAccount.ParentAccountId;
            account.Links = dtoAccount.Links;
            account.IsBlocked = dtoAccount.IsBlocked;
            account.IsComplete = dtoAccount.IsComplete;
            account.Options = dtoAccount.Options;
            // The foreign key follows the address's local auto-increment id. It is 0 when there is
            // no address or the address has not yet been stored.
            account.AddressId = dtoAccount.Address?.Id ?? 0;
            account.CreateDate = dtoAccount.CreateDate;
            account.DeleteDate = dtoAccount.DeleteDate;
            account.EditDate = dtoAccount.EditDate;
            account.SystemCaller = dtoAccount.SystemCaller;
            account.OriginSystemCaller = dtoAccount.OriginSystemCaller;
            account.OriginCreateDate = dtoAccount.OriginCreateDate;

            return account;
        }

        /// <summary>
        /// Tos the dto.
        /// </summary>
        /// <returns>AccountDto.</returns>
        public AccountDto ToDto()
        {
            // Reference-type members such as Address, Contacts and Options are assigned, not
            // copied, so the DTO and the account share them.
            AccountDto dtoAccount = new AccountDto();
            dtoAccount.Id = this.Id;
            dtoAccount.InactiveDate = this.AccountInactiveDate;
            dtoAccount.AccountOpenDate = this.AccountOpenDate;
            dtoAccount.AdditionalAddresses = this.AdditionalAddresses;
            dtoAccount.AdditionalPhones = this.AdditionalPhones;
            dtoAccount.AdditionalEmails = this.AdditionalEmails;
            dtoAccount.AnnualRevenue = this.AnnualRevenue;
            dtoAccount.Contacts = this.Contacts;
            dtoAccount.CurrencyIds = this.CurrencyIds;
            dtoAccount.DeliveryMethodId = this.DeliveryMethodId;
            dtoAccount.Description = this.Description;
            dtoAccount.IndustryTypeId = this.IndustryTypeId;
            dtoAccount.IsDeleted = this.IsDeleted;
            dtoAccount.LocationNumbers = this.LocationNumbers;
            dtoAccount.ParentAccountId = this.ParentAccountId;
            dtoAccount.Links = this.Links;
            dtoAccount.IsBlocked = this.IsBlocked;
            dtoAccount.IsComplete = this.IsComplete;
            dtoAccount.Name = this.Name;
            dtoAccount.HomeLocationNumber = this.HomeLocationNumber;
            dtoAccount.AccountTypeIds = this.AccountTypeIds;
            // ToList turns the enumerables into lists for the DTO. Null stays null rather than
            // becoming an empty list.
            dtoAccount.ExternalReferenceIds = this.ExternalReferences?.ToList();
            dtoAccount.ExtendedData = this.ExtendedData?.ToList();
            dtoAccount.VatNumbers = this.VatNumbers?.ToList();
            dtoAccount.Address = this.Address;
            // A new Email is always sent with type Personal, whatever type EmailObject holds. The
            // DTO's Email is never null, though its value may be.
            dtoAccount.Email = new Email { EmailTypeId = (int)EmailType.Personal, EmailValue = this.Email };
            dtoAccount.Phone = this.PhoneObject;
            dtoAccount.ProductsTypeIds = this.ProductsTypeIds;
            dtoAccount.Options = this.Options;
            dtoAccount.TimeStamp = this.TimeStamp;
            dtoAccount.CreateDate = this.CreateDate;
            dtoAccount.DeleteDate = this.DeleteDate;
            dtoAccount.EditDate = this.EditDate;
            dtoAccount.SystemCaller = this.SystemCaller;
            dtoAccount.OriginSystemCaller = this.OriginSystemCaller;
            dtoAccount.OriginCreateDate = this.OriginCreateDate;
            return dtoAccount;
        }
    }
}
