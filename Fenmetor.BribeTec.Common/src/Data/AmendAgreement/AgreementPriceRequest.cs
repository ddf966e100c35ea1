/*
 * Holds the previous and new pricing inputs of an agreement (location, inventory, dates and
 * month-to-month and all-inclusive flags) and flattens them into a transfer object. Callers fill
 * both sets of values, may copy the request with Clone, then call ToDto.
 */
using System;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class AgreementPriceRequest : ICloneable
    {
        public Int32 PreviousLocationNumber { get; set; }
        public Int32 LocationNumber { get; set; }
        public Int32 AgreementSaleTypeId { get; set; }
        public String AccountId { get; set; }
        public String ContactId { get; set; }
        public String BookingId { get; set; }
        public InventorySelection PreviousInventory { get; set; }
        public InventorySelection Inventory { get; set; }
        public DateTime PreviousEndDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime PreviousStartDate { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// The value is a fixed literal with no setter, so every request, clone and DTO carries the
        /// same source.
        /// </summary>
        public String RequestSource => "TeamHub";
        public Boolean PreviousIsMonthToMonth { get; set; }
        public Boolean IsMonthToMonth { get; set; }
        public Boolean PreviousIsAllInclusive { get; set; }
        public Boolean IsAllInclusive { get; set; }
        public int? PricingLogId { get; set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares both InventorySelection objects
        /// and changing one through the copy also changes the original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
        /// <summary>
        /// Reads InventoryId and ProductTypeId from both inventory selections, so PreviousInventory
        /// and Inventory must be set first, or a NullReferenceException is thrown. All other values
        /// are copied as they are, including null strings and a null PricingLogId.
        /// </summary>
        public AgreementPriceRequestDto ToDto()
        {
            AgreementPriceRequestDto dto = new AgreementPriceRequestDto()
            {
                PreviousLocationNumber = this.PreviousLocationNumber,
                LocationNumber = this.LocationNumber,
                AgreementSaleTypeId = this.AgreementSaleTypeId,
                AccountId = this.AccountId,
                ContactId = this.ContactId,
                BookingId = this.BookingId,                
                PreviousInventoryId = this.PreviousInventory.InventoryId,
                InventoryId = this.Inventory.InventoryId,
                PreviousProductTypeId = this.PreviousInventory.ProductTypeId,
                ProductTypeId = this.Inventory.ProductTypeId,
                PreviousEndDate = this.PreviousEndDate,
                EndDate = this.EndDate,
                PreviousStartDate = this.PreviousStartDate,
                StartDate = this.StartDate,
                RequestSource = this.RequestSource,
                PreviousIsMonthToMonth = this.PreviousIsMonthToMonth,
                IsMonthToMonth = this.IsMonthToMonth,
                PreviousIsAllInclusive = this.PreviousIsAllInclusive,
                IsAllInclusive = this.IsAllInclusive,
                PricingLogId = PricingLogId
            };
            return dto;
        }
    }
}
