/*
 * Payload form of one CreditRequest, with its line items reduced to their ids.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class CreditRequestDto
	{
		public decimal Amount { get; set; }
		public double Quantity { get; set; }
		public string CreditReasonId { get; set; }
		public IEnumerable<int> InvoiceLineItemIds { get; set; }
		public string Comment { get; set; }
	}
}
