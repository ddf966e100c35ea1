/*
 * Holds a forward charge in two shapes. ForwardChargeDto carries the raw fields, and ForwardCharge
 * adds currency data for display formatting. FromDto builds the second from the first but copies
 * only the description, unit and total amounts, invoice date, invoice type and recurring flag.
 * Neither type has JSON or SQLite attributes.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Extensions;
using System;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ForwardCharge
    {
        public int ForwardChargeId { get; set; }
        public DateTime CreateDate { get; set; }
        public string SaleStatus { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Quantity is a float, while all the money fields are decimal.
        /// </summary>
        public float Quantity { get; set; }
        public string CurrencyId { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountText { get; set; }
        public string ChargeDescription { get; set; }
        public string BookingId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int InvoiceTypeId { get; set; }
        public int ProductTypeId { get; set; }
        public string SaleItemLink { get; set; }      
        public string SaleId { get; set; }

        public Currency Currency { get; set; }
        public int NumberOfDigits { get; set; }

        public bool IsRecurring { get; set; }

        /// <summary>
        /// Recomputed on every read from Currency, TotalAmount and NumberOfDigits. FromDto sets
        /// neither Currency nor NumberOfDigits, so they stay null and 0 unless a caller assigns
        /// them.
        /// </summary>
        public string FormattedTotalAmount => Currency.FormatValue(TotalAmount, NumberOfDigits);

        /// <summary>
        /// Returns null for a null source. Every field not listed below keeps its default: zero for
        /// numbers, null for strings and Currency, and DateTime.MinValue for dates. This includes
        /// ForwardChargeId, the start, end and transaction dates, quantity, discount, and booking
        /// and sale ids.
        /// </summary>
        public static ForwardCharge FromDto(ForwardChargeDto source)
        {
            if (source == null) return null;

            return new ForwardCharge
            {
                ChargeDescription = source.ChargeDescription,
                UnitAmount = source.UnitAmount,
                TotalAmount = source.TotalAmount,
                InvoiceDate = source.InvoiceDate,
                InvoiceTypeId = source.InvoiceTypeId,
                IsRecurring = source.IsRecurring
            };
        }
    }

    /// <summary>
    /// Has the same fields as ForwardCharge without Currency, NumberOfDigits and
    /// FormattedTotalAmount.
    /// </summary>
    public class ForwardChargeDto
    {
        public int ForwardChargeId { get; set; }
        public DateTime CreateDate { get; set; }
        public string SaleStatus { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public float Quantity { get; set; }
        public string CurrencyId { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountText { get; set; }
        public string ChargeDescription { get; set; }
        public string BookingId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int InvoiceTypeId { get; set; }
        public int ProductTypeId { get; set; }
        public string SaleItemLink { get; set; }
        public string SaleId { get; set; }

        public bool IsRecurring { get; set; }
    }
}
