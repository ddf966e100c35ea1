/*
 * Holds an invoice for display: FromDto copies a subset of the InvoiceDto fields and converts each
 * line item. Title and FormattedAmount both come from TotalAmountTaxDueEx, and IsSelected is the
 * only property stored through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;
using Link = Fenmetor.BribeTec.Common.Data.Service.Link;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class Invoice : ObservableObject
    {
        public string Number { get; set; }

        public DateTime InvoiceDate { get; set; }

        public DateTime PaymentDueDate { get; set; }

        public int PaymentStatusId { get; set; }

        public string CurrencyId { get; set; }

        public int LanguageId { get; set; }

        public decimal TotalIncludingTax { get; set; }

        public decimal OutstandingBalance { get; set; }

        public string LegalFolioNumber { get; set; }

        public int LocationNumber { get; set; }

        public string AccountId { get; set; }

        public IEnumerable<LineItem> LineItems { get; set; }

        public int ConsolidatedInvoiceId { get; set; }

        public int InvoiceTypeId { get; set; }

        public bool IsForConsolidatedInvoice { get; set; }

        public decimal TaxTotal { get; set; }

        public decimal TotalAmountTaxDueEx { get; set; }

        public Option Option { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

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

        /// <summary>
        /// Formats the total excluding tax, not TotalIncludingTax.
        /// </summary>
        public string FormattedAmount => Currency.FormatValue((TotalAmountTaxDueEx), NumberOfDigits);

        /// <summary>
        /// The sign decides the label: -12.50 gives "Credit Note", while 0 or any positive total
        /// gives "Invoice".
        /// </summary>
        public string Title => TotalAmountTaxDueEx < decimal.Zero ? "Credit Note" : "Invoice";

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Copies only the id, the number, the invoice date, the totals, the tax and the line
        /// items; every other property stays at its default. TotalExcludingTax is stored as
        /// TotalAmountTaxDueEx. Line items are materialised into a list through LineItem.FromDto,
        /// and a null LineItems stays null.
        /// </summary>
        public static Invoice FromDto(InvoiceDto source)
        {
            return source == null
                       ? null
                       : new Invoice
                             {
                                 Id = source.Id,
                                 Number = source.Number,
                                 InvoiceDate = source.InvoiceDate,
                                 TotalIncludingTax = source.TotalIncludingTax,
                                 OutstandingBalance = source.OutstandingBalance,
                                 TaxTotal = source.TaxTotal,
                                 TotalAmountTaxDueEx = source.TotalExcludingTax,
                                 LineItems =
                                     source.LineItems?.Select(LineItem.FromDto)
                                           .ToList()
                             };
        }
    }
}
