/*
 * Holds one credit applied to an invoice line item, built from a CreditDto, and formats its amount
 * with the attached currency.
 */
using System;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class Credit : ObservableObject
    {
        public int Id { get; set; }

        public int LineItemId { get; set; }

        public int CreditReasonId { get; set; }

        public string CreditReason { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        public int RootLineItemId { get; set; }

        public DateTime CreateDate { get; set; }

        public string CreditedBy { get; set; }

        public string CreditInvoiceNumber { get; set; }

        public Service.Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }
        
        /// <summary>
        /// Set from the DTO as true exactly when the DTO's Version is 0.
        /// </summary>
        public bool IsInProgress { get; set; }

        public string FormattedAmount => Currency.FormatValue(Amount, NumberOfDigits);

        /// <summary>
        /// Returns null for null input. Currency, NumberOfDigits and CreditReason are not set here,
        /// so they stay at their defaults until assigned elsewhere.
        /// </summary>
        public static Credit FromDto(CreditDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new Credit
            {
                Id = source.Id,
                LineItemId = source.LineItemId,
                CreditReasonId = source.CreditReasonId,
                Quantity = source.Quantity,
                Amount = source.Amount,
                RootLineItemId = source.RootLineItemId,
                CreateDate = source.CreateDate,
                IsInProgress = source.Version == 0,
                CreditedBy = source.CreditedBy,
                CreditInvoiceNumber = source.InvoiceNumber
            };
        }
    }
}
