/*
 * A service request as sent to and read from a JSON API. It can also be stored as a SQLite row
 * whose primary key is ServiceRequestTypeId, with external references kept as a one-to-many child
 * list. The constructor starts both lists empty and sets IsDeleted to false. ToDto builds a
 * request from ItTicketingServiceData, joins its tags into one comma-separated string, and
 * flattens the converted fields into external references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ServiceRequest
    {
        #region Properties
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("requesterEmail")]
        public string RequesterEmail { get; set; }

        /// <summary>
        /// Ignore keeps SQLite from storing the list; JSON still carries it.
        /// </summary>
        [JsonProperty("copyEmails"), Ignore]
        public List<string> CopyEmails { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        /// <summary>
        /// The SQLite key is the request type id, not Id, so the table holds at most one row per
        /// request type.
        /// </summary>
        [PrimaryKey, JsonProperty("serviceRequestTypeId")]
        public string ServiceRequestTypeId { get; set; }

        [JsonProperty("serviceRequestTypeName")]
        public string ServiceRequestTypeName { get; set; }

        [JsonProperty("serviceRequestSource")]
        public string ServiceRequestSource { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        [JsonProperty("deleteDate")]
        public string DeleteDate { get; set; }

        [JsonProperty("editDate")]
        public string EditDate { get; set; }

        /// <summary>
        /// OneToMany ties ExternalReference rows to this request through their ServiceRequestId
        /// column for SQLiteNetExtensions.
        /// </summary>
        [JsonProperty("externalReferenceIds"), OneToMany("ServiceRequestId")]
        public List<ExternalReference> ExternalReferences { get; set; }

        /// <summary>
        /// Nullable, but the constructor sets false, so it is null only when something assigns
        /// null, such as a JSON null.
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// Tags are stored as one comma-joined string so they fit a single column. ToDto builds
        /// them this way, and the named converter handles the JSON form.
        /// </summary>
        [JsonProperty("defaultTags"), JsonConverter(typeof(IEnumerableToStringJsonConverter))]
        public string DefaultTagsString { get; set; }

        /// <summary>
        /// Splits on commas: "a,b" gives a and b, an empty string gives one empty entry, and null
        /// gives null. A tag that contains a comma comes back as two tags.
        /// </summary>
        public IEnumerable<string> DefaultTags => DefaultTagsString?.Split(',');

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        [JsonProperty("systemCaller")]
        public string SystemCaller { get; set; }

        /// <summary>
        /// Kept out of the SQLite row and carried only in JSON.
        /// </summary>
        [JsonProperty("links"), Ignore]
        public List<Link> Links { get; set; }

        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        [JsonProperty("jobId")]
        public string JobId { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("subCategoryId")]
        public string SubCategoryId { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("subSource")]
        public string SubSource { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("xmlContent")]
        public string XmlContent { get; set; }

        [JsonProperty("resolvedDate")]
        public string ResolvedDate { get; set; }

        [JsonProperty("closedDate")]
        public string ClosedDate { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts both lists empty so callers can add to them without a null check. ToDto then
        /// replaces both with its own values.
        /// </summary>
        public ServiceRequest()
        {
            ExternalReferences = new List<ExternalReference>();
            CopyEmails = new List<string>();
            IsDeleted = false;
        }
        #endregion

        #region Serviceconnectors

        /// <summary>
        /// Returns null for null input. Only the description, requester, location, type fields,
        /// copy emails, tags and external references are set; state, priority, id, dates and the
        /// other strings stay null.
        /// </summary>
        public static ServiceRequest ToDto(ItTicketingServiceData itTicketingServiceData)
        {
            if (itTicketingServiceData == null) return null;

            // Null tags are treated as an empty list, giving an empty string, while tags a and b
            // give "a,b". Each field's ToDto yields a sequence of references, and SelectMany
            // flattens them in field order into one list.
            var serviceRequest = new ServiceRequest()
            {
                Description = itTicketingServiceData.Description,
                RequesterEmail = itTicketingServiceData.RequesterEmail,
                LocationNumber = itTicketingServiceData.LocationNumber,
                ServiceRequestTypeId= itTicketingServiceData.ServiceRequestTypeId,
                ServiceRequestTypeName= itTicketingServiceData.ServiceRequestTypeName,
                ServiceRequestSource= itTicketingServiceData.ServiceRequestSource,
                CopyEmails = itTicketingServiceData.CopyEmails, 
                DefaultTagsString = string.Join(",", itTicketingServiceData.DefaultTags ?? new List<string>()) ?? string.Empty,
                ExternalReferences = itTicketingServiceData.Fields.SelectMany(item => item.ToDto()).ToList()
            };

            return serviceRequest;
        }

        #endregion
    }
}
