/*
 * Represents one contact row in customer search results, filled from a service contact and
 * extending the shared account fields. Role ids drive the primary and invoice flags, and the
 * display name and description are derived on read and left out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class ContactSearchResult : CustomerSearchResult
    {
        public ContactSearchResult()
        {
        }

        public ContactSearchResult(Service.Contact contact)
        {
            ContactId = contact.Id;
            ContactFirstName = contact.FirstName;
            ContactLastName = contact.LastName;
            ContactEmails = new List<string> { contact.Email };
            // Only a primary contact gets a role list; the 1 written here is the id
            // IsPrimaryContact checks, while other contacts keep null role ids and report false
            // for both flags.
            if (contact.IsPrimary)
            {
                ContactRoleIds = new[] { 1 };
            }
        }

        public string ContactId { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public bool ContactIsActive { get; set; }
        public IEnumerable<int> ContactRoleIds { get; set; }
        public IEnumerable<string> ContactEmails { get; set; }

        [JsonIgnore]
        public bool IsPrimaryContact => ContactRoleIds?.Any(id => id == 1) ?? false;

        [JsonIgnore]
        public bool IsInvoiceContact => ContactRoleIds?.Any(id => id == 4) ?? false;

        [JsonIgnore]
        public string ContactDisplayName
        {
            get
            {
                // Names count as present only if non-blank after trimming, but are returned
                // untrimmed: last Doe and first Jane give "Doe, Jane", and a blank first name
                // gives "Doe".
                if (!string.IsNullOrEmpty(ContactLastName?.Trim()) && !string.IsNullOrEmpty(ContactFirstName?.Trim()))
                {
                    return ContactLastName + ", " + ContactFirstName;
                }
                else if (!string.IsNullOrEmpty(ContactLastName?.Trim()) && string.IsNullOrEmpty(ContactFirstName?.Trim()))
                {
                    return ContactLastName;
                }
                else if (!string.IsNullOrEmpty(ContactFirstName?.Trim()) && string.IsNullOrEmpty(ContactLastName?.Trim()))
                {
                    return ContactFirstName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [JsonIgnore]
        public string ContactDescription
        {
            get
            {
                string description = AccountName;

                // AccountName is not set by the contact constructor, so a row built that way
                // starts from null and, with email a@b, reads ", a@b".
                if (ContactEmails != null && ContactEmails.Any())
                {
                    description += ", " + ContactEmails.First();
                }

                return description;
            }
        }
    }
}
