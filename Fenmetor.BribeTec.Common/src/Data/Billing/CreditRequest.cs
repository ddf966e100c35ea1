/*
 * Collects the line items for one credit and derives totals from them. The unit price, the amount
 * still creditable and the maximum quantity are sums over LineItems, and each is shown through
 * Currency.FormatValue with NumberOfDigits. CreditRequestExtensions.ToDto turns the request into
 * the payload.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class CreditRequest
    {
        public CreditRequest()
        {
            LineItems = new List<LineItem>();
        }

        /// <summary>
        /// ToList copies the sequence, so later changes to the caller's source are not seen. A null
        /// sequence throws ArgumentNullException.
        /// </summary>
        public CreditRequest(IEnumerable<LineItem> lineItems)
        {
            LineItems = lineItems.ToList();
        }

        public CreditRequest(LineItem lineItem)
        {
            LineItems = new List<LineItem>() { lineItem };
        }

        public IEnumerable<LineItem> LineItems { get; set; }

        public string InvoiceId { get; set; }

        public string ServiceId { get; set; }

        public string ServiceName { get; set; }

        public string CategoryName { get; set; }

        public string DateDescription { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        public double Quantity { get; set; }

        public decimal Amount { get; set; }

        public string Comment { get; set; }

        public string CreditReasonId { get; set; }

        /// <summary>
        /// Adds up the unit price of every item, so two items priced 10 and 15 give 25. With no
        /// items the result is zero.
        /// </summary>
        public decimal UnitPrice => LineItems.Any() ? LineItems.Sum(x => x.UnitPrice) : decimal.Zero;

        public decimal RemainingAmountToCredit => LineItems.Any() ? LineItems.Sum(x => x.TotalCreditAmount) : decimal.Zero;

        public decimal MaximumQuantityToCredit => LineItems.Any()
                                                      ? LineItems.Sum(x => x.TotalCreditQuantity)
                                                      : decimal.Zero;

        public string FormattedUnitPrice => Currency.FormatValue(UnitPrice, NumberOfDigits);

        public string FormattedRemainingAmountToCredit => Currency.FormatValue(RemainingAmountToCredit, NumberOfDigits);

        /// <summary>
        /// Amount is negated for display, so an Amount of 30 is formatted as -30.
        /// </summary>
        public string FormattedAmount => Currency.FormatValue(-Amount, NumberOfDigits);
    }
}
