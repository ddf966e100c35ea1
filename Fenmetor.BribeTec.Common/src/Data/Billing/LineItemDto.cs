/*
 * A line item as received, whose nullable amounts, ids and flags LineItem.FromDto turns into zero
 * or false.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System;
    using System.Collections.Generic;

    public class LineItemDto
    {
        public int Id { get; set; }

        public int InvoiceId { get; set; }

        public string Description { get; set; }

        public string NativeDescription { get; set; }

        public decimal Quantity { get; set; }

        public int? UnitId { get; set; }

        public decimal? UnitPrice { get; set; }

        public decimal? Amount { get; set; }

        public decimal? TaxAmount { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public decimal? TotalCreditQuantity { get; set; }

        public decimal? TotalCreditAmount { get; set; }

        public DateTime SoldDate { get; set; }

        public int? ServiceSaleId { get; set; }

        public int? ServiceCategoryId { get; set; }

        public int? ServiceId { get; set; }

        public string GroupingKey { get; set; }

        public string ContactId { get; set; }

        /// <summary>
        /// LineItem.FromDto does not read this value; it derives HasCreditInProgress from Credits
        /// instead.
        /// </summary>
        public bool? HasCreditInProgress { get; set; }

        /// <summary>
        /// LineItem.FromDto copies this into CanBeCreditedAutomatically, with null as false.
        /// </summary>
        public bool? CanCredit { get; set; }

        /// <summary>
        /// These are the credits that have been raised for the line item.
        /// </summary>
        public IList<CreditDto> Credits { get; set; }

        public IList<ExtendedData> ExtendedData { get; set; }

        public int? ProductTypeId { get; set; }

        /// <summary>
        /// This is the Billing Options type with its IsGrouped and BillInAdvance flags.
        /// </summary>
        public Options Options { get; set; }

        public bool IsRecurring { get; set; }
    }
}
