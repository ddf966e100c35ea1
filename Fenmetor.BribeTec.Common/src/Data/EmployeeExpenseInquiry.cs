/*
 * Gives each property a fixed camel-case JSON name through Newtonsoft's JsonProperty, so renaming
 * a C# property leaves the wire field unchanged, while editing a JsonProperty string changes what
 * the service receives.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// An employee expense inquiry posted as a CRM service request, with the same field names as
    /// ServiceRequest; the inquiry details travel in XmlContent.
    /// </summary>
    public class EmployeeExpenseInquiry
    {
        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Both category ids are strings here, so they are written as JSON strings, not as numbers.
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("subCategoryId")]
        public string SubCategoryId { get; set; }

        [JsonProperty("requesterEmail")]
        public string RequesterEmail { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("subSource")]
        public string SubSource { get; set; }

        [JsonProperty("serviceRequestSource")]
        public string ServiceRequestSource { get; set; }

        [JsonProperty("serviceRequestTypeName")]
        public string ServiceRequestTypeName { get; set; }

        /// <summary>
        /// The XML is carried as an ordinary JSON string, so its markup is escaped within the body
        /// rather than nested as JSON.
        /// </summary>
        [JsonProperty("xmlContent")]
        public string XmlContent { get; set; }

        [JsonProperty("externalReferenceIds")]
        public List<ExternalReferenceId> ExternalReferenceIds { get; set; }
    }
}
