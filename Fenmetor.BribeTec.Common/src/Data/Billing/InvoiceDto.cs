/*
 * Carries invoice data as received. Invoice.FromDto reads only Id, Number, InvoiceDate,
 * TotalIncludingTax, OutstandingBalance, TaxTotal, TotalExcludingTax and LineItems from it.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Service;
using Link = Fenmetor.BribeTec.Common.Data.Service.Link;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class InvoiceDto
    {
        public string Number { get; set; }

        public DateTime InvoiceDate { get; set; }

        public DateTime PaymentDueDate { get; set; }

        public int PaymentStatusId { get; set; }

        public string CurrencyId { get; set; }

        public int LanguageId { get; set; }

        public decimal TotalIncludingTax { get; set; }

        public decimal OutstandingBalance { get; set; }

        public int LocationNumber { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// Each item is converted through LineItem.FromDto when an Invoice is built.
        /// </summary>
        public IEnumerable<LineItemDto> LineItems { get; set; }

        public int ConsolidatedInvoiceId { get; set; }

        public int InvoiceTypeId { get; set; }

        public bool IsForConsolidatedInvoice { get; set; }

        public decimal TaxTotal { get; set; }

        /// <summary>
        /// Becomes Invoice.TotalAmountTaxDueEx, whose sign decides whether the invoice is titled as
        /// a credit note.
        /// </summary>
        public decimal TotalExcludingTax { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime DeleteDate { get; set; }

        public DateTime EditDate { get; set; }

        public IEnumerable<ExternalReferenceId> ExternalReferenceIds { get; set; }

        public IEnumerable<ExtendedData> ExtendedData { get; set; }

        public bool IsDeleted { get; set; }

        public string ModifiedBy { get; set; }

        public string SystemCaller { get; set; }

        public string TimeStamp { get; set; }

        public string Id { get; set; }
        public IEnumerable<Link> Links { get; set; }
    }
}
