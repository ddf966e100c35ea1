/*
 * Converts a CreditRequest into a CreditRequestDto, or null for null input.
 */
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public static class CreditRequestExtensions
    {
        public static CreditRequestDto ToDto(this CreditRequest creditRequest)
        {
            return creditRequest == null ? null : new CreditRequestDto
            {
                Amount = creditRequest.Amount,
                Quantity = creditRequest.Quantity,
                InvoiceLineItemIds = creditRequest.LineItems.Select(l => l.Id),
                Comment = creditRequest.Comment,
                CreditReasonId = creditRequest.CreditReasonId
            };
        }
    }
}
