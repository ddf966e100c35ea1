/*
 * A contact as both a JSON payload and a SQLite row: SQLite's Ignore keeps complex members such as
 * EmailObject, PhoneObject, Address, external references and option maps out of the table, while
 * JsonIgnore keeps the flat Email and Phone strings out of the JSON. Those string properties read
 * and write through the nested objects, so the JSON shape and the stored column share one value.
 * MobilePhone, FullName and CreditCardContactId are computed on each read from other properties
 * and are neither stored nor serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class Contact
    {
        /// <summary>
        /// Both option maps start empty, so a Contact built in code or read from JSON that omits
        /// them has dictionaries rather than null.
        /// </summary>
        public Contact()
        {
            AccountOptions = new Dictionary<string, bool>();
            Options = new Dictionary<string, bool>();
        }

        [ JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("email"), Ignore]
        public Email EmailObject { get; set; }

        [JsonProperty("additionalPhones"), Ignore]
        public IEnumerable<Phone> AdditionalPhones { get; set; }

        /// <summary>
        /// Picks the first additional phone whose PhoneTypeId is 3000, or null when there is none
        /// or AdditionalPhones is null.
        /// </summary>
        [JsonIgnore, Ignore]
        public Phone MobilePhone => AdditionalPhones?.FirstOrDefault(x => x.PhoneTypeId == 3000);
        
        [JsonIgnore]
        public string Email
        {
            get => EmailObject?.EmailValue;
            // Setting Email when EmailObject is null creates one with EmailTypeId 1000; otherwise
            // only the value changes and the existing type id is kept.
            set
            {
                if (EmailObject == null)
                {
                    EmailObject = new Email
                    {
                        EmailTypeId = 1000,
                        EmailValue = value
                    };
                }
                else
                {
                    EmailObject.EmailValue = value;
                }
            }
        }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }
        
        /// <summary>
        /// Plain concatenation with one space: FirstName "Ann" with a null LastName gives "Ann "
        /// with a trailing space, and both null give " ".
        /// </summary>
        [JsonIgnore, Ignore]
        public string FullName => FirstName + " " + LastName;

        [JsonProperty("jobTitle")]
        public string JobTitle { get; set; }

        [JsonProperty("phone"), Ignore]
        public Phone PhoneObject { get; set; }
        
        [JsonIgnore]
        public string Phone
        {
            get => PhoneObject?.Number;
            // Like Email, the setter creates a Phone with PhoneTypeId 1000 only when PhoneObject
            // is null and otherwise updates Number in place.
            set
            {
                if (PhoneObject == null)
                {
                    PhoneObject = new Phone
                    {
                        PhoneTypeId = 1000,
                        Number = value
                    };
                }
                else
                {
                    PhoneObject.Number = value;
                }
            }
        }

        [JsonProperty("address"), Ignore]
        public Address Address { get; set; }

        [JsonProperty("preferredLanguageId")]
        public string PreferredLanguageId { get; set; }

        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        /// <summary>
        /// Indicates if the contact is the main contact
        /// of an account, used when creating a new Company
        /// </summary>
        [JsonProperty("isPrimary"), Ignore]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Indicates if the account is active or not
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Indicates if charges to this contact can be sent to the
        /// company's credit card
        /// </summary>
        [JsonProperty("canChargeToCompanyAccount")]
        public bool CanChargeToCompanyAccount { get; set; }

        /// <summary>
        /// Public booking account options
        /// </summary>
        [JsonProperty("accountOptions"), Ignore]
        public Dictionary<string, bool> AccountOptions { get; set; }

        [JsonProperty("paymentCards")]
        public IEnumerable<PaymentCard> PaymentCards { get; set; }
        
        [JsonProperty("homeLocationNumber")]
        public string HomeLocationNumber { get; set; }
        
        [JsonProperty("gender")]
        public Gender Gender { get; set; }
        
        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }
        
        /// <summary>
        /// Gets this contact's current credit card contact ID on Titan INGENICO SYSTEM
        /// </summary>
        [Ignore, JsonIgnore]
        public int CreditCardContactId
        {
            // Reads the identifier from the first external reference named
            // "Titan/Contact/CreditCardContactID"; a missing list, a missing entry or non-integer
            // text such as "abc" all give 0, so 0 means no usable id.
            get
            {
                var titanId = this.ExternalReferences
                    ?.FirstOrDefault(x => x.SystemName.Equals("Titan/Contact/CreditCardContactID"))?.Identifier;
                
                if (int.TryParse(titanId, out var creditCardId))
                {
                    return creditCardId;
                }

                return 0;
            }
        }
        /// <summary>
        /// AccountId is ignored by both SQLite and JSON, so it lives only in memory and must be set
        /// by whoever loads the contact.
        /// </summary>
        [Ignore, JsonIgnore]
        public string AccountId { get; set; }
        [JsonProperty("externalReferenceIds"), Ignore]
        public List<ExternalReference> ExternalReferences { get; set; }
        [JsonProperty("additionalEmails"), Ignore]
        public List<Email> AdditionalEmails { get; set; }
        [JsonProperty("additionalAddresses"), Ignore]
        public List<Address> AdditionalAddresses { get; set; }
        /// <summary>
        /// Public booking contact options
        /// </summary>
        [JsonProperty("options"), Ignore]
        public Dictionary<string, bool> Options { get; set; }
        /// <summary>
        /// CreateDate and EditDate are non-nullable and SQLite-ignored, so they come only from JSON
        /// and read as DateTime.MinValue when absent.
        /// </summary>
        [JsonProperty("createDate"), Ignore]
        public DateTime CreateDate { get; set; }
        [JsonProperty("editDate"), Ignore]
        public DateTime EditDate { get; set; }
        
        /// <summary>
        /// System name of the service that updated/created this account
        /// </summary>
        [JsonProperty("systemCaller"), Ignore]
        public string SystemCaller { get; set; }
        
        /// <summary>
        /// System name of the origin service that originally called the createAccountSummary action
        /// </summary>
        [JsonProperty("originSystemCaller"), Ignore]
        public string OriginSystemCaller { get; set; }

        /// <summary>
        /// The original create dateo f this contact by the OriginSystemCaller service
        /// </summary>
        [JsonProperty("originCreateDate"), Ignore]
        public DateTime OriginCreateDate { get; set; }

        [JsonProperty("extendedData"), Ignore]
        public IEnumerable<ExtendedData> ExtendedData { get; set; }
    }
}
