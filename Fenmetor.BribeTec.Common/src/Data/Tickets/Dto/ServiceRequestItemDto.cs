/*
 * Shape of one service request as exchanged in JSON, turned into a Ticket by
 * TicketExtensions.FromDto. ServiceRequestSource decides which fields that conversion reads: CRM
 * requests use StatusReason or StatusReasonId plus external references, and Samanage requests use
 * State, external references and TagsList. Each coded field pairs a JSON-mapped id with a
 * JsonIgnore PublicKeyValuePair that is never filled from JSON; when that pair is set, FromDto
 * prefers its Description over the raw id. Dates stay as strings and are parsed only during
 * conversion.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.Tickets.Dto
{
    public class ServiceRequestItemDto
    {
        [Reference("TicketingStatus", "StatusReason")]
        [JsonProperty("statusReasonId")]
        public string StatusReasonId { get; set; }

        /// <summary>
        /// Not serialized; for CRM tickets FromDto takes the status from this Description and falls
        /// back to StatusReasonId when this is null.
        /// </summary>
        [JsonIgnore]
        public PublicKeyValuePair StatusReason { get; set; }

        [Reference("TicketingSource", "TicketingSource")]
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair TicketingSource { get; set; }

        [Reference("TicketingSubSource", "TicketingSubSource")]
        [JsonProperty("subSource")]
        public string SubSource { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair TicketingSubSource { get; set; }

        [Reference("TicketingCategory", "TicketingCategory")]
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair TicketingCategory { get; set; }

        [Reference("TicketingSubCategory", "TicketingSubCategory")]
        [JsonProperty("subCategoryId")]
        public string SubCategoryId { get; set; }

        /// <summary>
        /// Not serialized; its Description, when present, is used in place of SubCategoryId to
        /// build the ticket category.
        /// </summary>
        [JsonIgnore]
        public PublicKeyValuePair TicketingSubCategory { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("assignedTeam")]
        public string AssignedTeam { get; set; }

        [JsonProperty("assignedUser")]
        public string AssignedUser { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Null when the field is absent or null, as it may be for Samanage tickets.
        /// </summary>
        [JsonProperty("hiddenFromLocation")]
        public bool? IsHiddenFromLocation { get; set; }

        [JsonProperty("requesterEmail")]
        public string RequesterEmail { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Kept as text; FromDto sets Ticket.EditDate only when DateTime.TryParse accepts it, so a
        /// missing or malformed value leaves the ticket date untouched.
        /// </summary>
        [JsonProperty("editDate")]
        public string EditDate { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        /// <summary>
        /// Compared exactly against "CRM" and "Samanage" in FromDto; any other value, including a
        /// different casing, skips both source-specific branches.
        /// </summary>
        [JsonProperty("serviceRequestSource")]
        public string ServiceRequestSource { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        /// <summary>
        /// Searched by SystemName with the first match winning; when the list is null the derived
        /// case and subcategory fields become null.
        /// </summary>
        [JsonProperty("externalReferenceIds")]
        public List<ExternalReference> ExternalReferenceIds { get; set; }                                       

        [JsonProperty("state")]
        public string State { get; set; }                                       

        [JsonProperty("resolvedDate")]
        public string ResolvedDate { get; set; }                                       

        [JsonProperty("closedDate")]
        public string ClosedDate { get; set; }   
        
        [JsonProperty("tagsList")]
        public IEnumerable<TicketTagDto> TagsList { get; set; }
    }
}
