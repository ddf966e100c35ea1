/*
 * Describes a whole order for an agreement change as JSON. It covers who the order is for, sale
 * and move types, options, contract term, notice and break terms, price totals, inventory lines,
 * applied offers, and the state of the agreement being replaced. Nested values use the other Dto
 * types (OptionsDto, NoticePeriodDto, InventoryInstanceDto, PreviousInventoryInfoDto,
 * OffersAppliedDto). ExtendedData is a mutable List, so OrderExtensions.AddUpdateExtendedData can
 * add or update key/value pairs in place. Fields named previous* hold the earlier agreement's
 * values beside the new ones.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Service;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class OrderDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }
        /// <summary>
        /// A List rather than IEnumerable because AddUpdateExtendedData appends to it. It can be
        /// null after deserialization until that method creates it.
        /// </summary>
        [JsonProperty("extendedData")]
        public List<ExtendedData> ExtendedData { get; set; }
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("links")]
        public IEnumerable<Link> Links { get; set; }
        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }
        [JsonProperty("accountId")]
        public string AccountId { get; set; }
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        [JsonProperty("opportunityReferences")]
        public IEnumerable<string> OpportunityReferences { get; set; }
        [JsonProperty("opportunityIds")]
        public IEnumerable<string> OpportunityIds { get; set; }
        [JsonProperty("saleTypeId")]
        public int SaleTypeId { get; set; }
        [JsonProperty("moveTypeId")]
        public int MoveTypeId { get; set; }
        /// <summary>
        /// Null when the JSON omits options, so check it before reading its flags.
        /// </summary>
        [JsonProperty("options")]
        public OptionsDto Options { get; set; }
        [JsonProperty("orderProcessTypeId")]
        public int OrderProcessTypeId { get; set; }
        /// <summary>
        /// StartDate, EndDate and the other non-nullable DateTime fields read as DateTime.MinValue
        /// when the JSON leaves them out. An absent date is therefore never null.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("noticePeriod")]
        public NoticePeriodDto NoticePeriod { get; set; }
        /// <summary>
        /// Read together with ContractTermUnitId, since the number alone has no unit. The decimal
        /// type allows fractional terms.
        /// </summary>
        [JsonProperty("contractTerm")]
        public decimal ContractTerm { get; set; }
        [JsonProperty("contractTermUnitId")]
        public int ContractTermUnitId { get; set; }
        [JsonProperty("discountApplied")]
        public decimal DiscountApplied { get; set; }
        [JsonProperty("products")]
        public List<ProductDto> Products { get; set; }
        [JsonProperty("productGroupId")]
        public int ProductGroupId { get; set; }
        [JsonProperty("adjustedPrice")]
        public decimal AdjustedPrice { get; set; }
        [JsonProperty("contractListPrice")]
        public decimal ContractListPrice { get; set; }
        [JsonProperty("retainer")]
        public decimal Retainer { get; set; }
        [JsonProperty("hasBreakClause")]
        public bool HasBreakClause { get; set; }
        [JsonProperty("breakPenalty")]
        public decimal BreakPenalty { get; set; }
        /// <summary>
        /// Non-nullable, so an order always carries a BreakDate value, which is DateTime.MinValue
        /// when the JSON has none.
        /// </summary>
        [JsonProperty("breakDate")]
        public DateTime BreakDate { get; set; }
        [JsonProperty("breakNoticePeriod")]
        public NoticePeriodDto BreakNoticePeriod { get; set; }
        /// <summary>
        /// A string, unlike most of the other id fields here, which are ints.
        /// </summary>
        [JsonProperty("currencyId")]
        public string CurrencyId { get; set; }
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("isInternal")]
        public bool IsInternal { get; set; }
        [JsonProperty("internalEmails")]
        public List<string> InternalEmails { get; set; }
        /// <summary>
        /// Current inventory lines. Each InventoryInstanceDto also has its own previous* values,
        /// while PreviousInventoryInstances is a separate list with nullable previous details.
        /// </summary>
        [JsonProperty("inventoryInstances")]
        public List< InventoryInstanceDto> InventoryInstances { get; set; }
        [JsonProperty("previousInventoryInstances")]
        public List<PreviousInventoryInfoDto> PreviousInventoryInstances { get; set; }
        [JsonProperty("offersApplied")]
        public List<OffersAppliedDto> OffersApplied { get; set; }
        /// <summary>
        /// The previous* fields from here to PreviousNotificationDueDate describe the agreement
        /// being replaced. PreviousNoticePeriod has the same NoticePeriodDto shape as NoticePeriod.
        /// </summary>
        [JsonProperty("previousReferenceNumber")]
        public string PreviousReferenceNumber { get; set; }
        [JsonProperty("previousStartDate")]
        public DateTime PreviousStartDate { get; set; }
        [JsonProperty("previousContractTerm")]
        public decimal PreviousContractTerm { get; set; }
        [JsonProperty("previousNoticePeriod")]
        public NoticePeriodDto PreviousNoticePeriod { get; set; }
        [JsonProperty("previousNotificationDueDate")]
        public DateTime PreviousNotificationDueDate { get; set; }
        [JsonProperty("notificationDueDate")]
        public DateTime NotificationDueDate { get; set; }
        [JsonProperty("orderAdjustmentReasonId")]
        public int OrderAdjustmentReasonId { get; set; }
        [JsonProperty("orderOverrideTypeId")]
        public int OrderOverrideTypeId { get; set; }
        /// <summary>
        /// The only nullable date in the order, so an absent value stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("relivenDate")]
        public DateTime? RelivenDate { get; set; }
        [JsonProperty("supersededReferenceNumbers")]
        public IEnumerable<string> SupersededReferenceNumbers { get; set; }
        [JsonProperty("cadkad")]
        public string Cadcad { get; set; }
        [JsonProperty("signatureAchievedDate")]
        public DateTime SignatureAchievedDate { get; set; }
        [JsonProperty("agreementSaleTypeId")]
        public int AgreementSaleTypeId { get; set; }
        [JsonProperty("orderStatusId")]
        public int OrderStatusId { get; set; }
        [JsonProperty("internalUserId")]
        public int InternalUserId { get; set; }
        [JsonProperty("agreementStatusId")]
        public int AgreementStatusId { get; set; }
        [JsonProperty("agreementSourceId")]
        public int AgreementSourceId { get; set; }
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }
        [JsonProperty("agreementEndDate")]
        public DateTime AgreementEndDate { get; set; }
        [JsonProperty("deleteDate")]
        public DateTime DeleteDate { get; set; }
        [JsonProperty("editDate")]
        public DateTime EditDate { get; set; }
        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }
        [JsonProperty("systemCaller")]
        public string SystemCaller { get; set; }
    }
}
