/*
 * Describes one inventory line of an order as JSON. It holds current booking details (inventory,
 * usage, configuration type, sale, capacity, delegates, product and variant) next to previous*
 * copies of the same details. It also carries the money figures and price steps for the line.
 * OrderDto.InventoryInstances holds a list of these.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class InventoryInstanceDto
    {
        [JsonProperty("inventoryId")]
        public int InventoryId { get; set; }
        [JsonProperty("inventoryUsageId")]
        public int InventoryUsageId { get; set; }
        [JsonProperty("inventoryConfigurationTypeId")]
        public int InventoryConfigurationTypeId { get; set; }
        [JsonProperty("inventoryName")]
        public string InventoryName { get; set; }
        /// <summary>
        /// SaleId is a string while PreviousSaleId is an int, so the two need a conversion before
        /// they can be compared.
        /// </summary>
        [JsonProperty("saleId")]
        public string SaleId { get; set; }
        [JsonProperty("inventoryCapacity")]
        public int InventoryCapacity { get; set; }
        [JsonProperty("inventorySaleId")]
        public int InventorySaleId { get; set; }
        [JsonProperty("inventoryUsageVersion ")]
        public int InventoryUsageVersion { get; set; }
        [JsonProperty("numberOfDelegates")]
        public int NumberOfDelegates { get; set; }
        [JsonProperty("productId")]
        public int ProductId { get; set; }
        [JsonProperty("productVariantId")]
        public int ProductVariantId { get; set; }
        /// <summary>
        /// The previous* properties mirror the current ones. They are plain ints, so an absent
        /// value reads as 0, which cannot be told apart from an id of 0. PreviousInventoryInfoDto
        /// uses nullable fields for this instead.
        /// </summary>
        [JsonProperty("previousInventoryId")]
        public int PreviousInventoryId { get; set; }
        [JsonProperty("previousInventorySaleId")]
        public int PreviousInventorySaleId { get; set; }
        [JsonProperty("previousNumberOfDelegates")]
        public int PreviousNumberOfDelegates { get; set; }
        [JsonProperty("capacity")]
        public int Capacity { get; set; }
        [JsonProperty("previousSaleId")]
        public int PreviousSaleId { get; set; }
        [JsonProperty("previousInventoryUsageId")]
        public int PreviousInventoryUsageId { get; set; }
        [JsonProperty("previousInventoryConfigurationTypeId")]
        public int PreviousInventoryConfigurationTypeId { get; set; }
        [JsonProperty("previousInventoryUsageVersion")]
        public int PreviousInventoryUsageVersion { get; set; }
        [JsonProperty("previousInventoryCapacity")]
        public int PreviousInventoryCapacity { get; set; }
        [JsonProperty("previousName")]
        public string PreviousName { get; set; }
        [JsonProperty("previousProductId")]
        public int PreviousProductId { get; set; }
        [JsonProperty("previousProductVariantId")]
        public int PreviousProductVariantId { get; set; }
        /// <summary>
        /// All money fields are decimal, which avoids the rounding drift of floating point. Missing
        /// values read as 0.
        /// </summary>
        [JsonProperty("retainerAmount")]
        public decimal RetainerAmount { get; set; }
        [JsonProperty("breakPenaltyAmount")]
        public decimal BreakPenaltyAmount { get; set; }
        [JsonProperty("discountApplied")]
        public decimal DiscountApplied { get; set; }
        [JsonProperty("listPrice ")]
        public decimal ListPrice { get; set; }
        [JsonProperty("proposedPrice")]
        public decimal ProposedPrice { get; set; }
        [JsonProperty("overridePrice")]
        public Decimal OverridePrice { get; set; }
        /// <summary>
        /// Stays null when the JSON has no priceSteps array. Enumerate it only after a null check.
        /// </summary>
        [JsonProperty("priceSteps")]
        public IEnumerable<PriceStepDto> PriceSteps { get; set; }
        [JsonProperty("price")]
        public Decimal Price { get; set; }
        /// <summary>
        /// Non-nullable here, unlike AgreementPriceRequestDto.PricingLogId, so a missing id becomes
        /// 0.
        /// </summary>
        [JsonProperty("pricingLogId")]
        public int PricingLogId { get; set; }

    }
}
