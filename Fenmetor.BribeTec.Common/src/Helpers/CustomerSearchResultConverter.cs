/*
 * Picks the concrete search result class for a JSON object from its indexDocumentType value and
 * leaves filling its properties to JsonHierarchyConverter.
 */
using System;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Newtonsoft.Json.Linq;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public class CustomerSearchResultConverter : JsonHierarchyConverter<CustomerSearchResult>
    {
        protected override CustomerSearchResult Create(JObject jsonObject)
        {
            // The property must be present. The comparison ignores case, so "Contact" and
            // "CONTACT" both give a ContactSearchResult, and any other value throws a
            // JsonException.
            var documentType = jsonObject["indexDocumentType"].ToString().ToLowerInvariant();

            switch (documentType)
            {
                case "contact":
                    return new ContactSearchResult();
                case "account":
                    return new AccountSearchResult();
                default:
                    throw new JsonException($"Can not deserialize CustomerSearchResult. Document type {documentType} is unknown");
            }
        }
    }
}
