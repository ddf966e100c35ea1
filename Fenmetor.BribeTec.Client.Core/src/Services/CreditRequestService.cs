/*
 * Collects credit requests in memory and rejects any whose line items are already held by a stored
 * request. Later it sends them to the API service grouped by invoice. ContainsLineItem underlies
 * the add check, and SubmitAllCreditRequests empties the list once every group has been sent.
 */
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Exceptions;
using Fenmetor.BribeTec.Common.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class CreditRequestService : ICreditRequestService
    {
        private readonly IApiService _managerService;
        private readonly List<CreditRequest> _creditRequests;

        public CreditRequestService(IApiService managerService)
        {
            _managerService = managerService;
            _creditRequests = new List<CreditRequest>();
        }

        public IEnumerable<CreditRequest> CreditRequests => _creditRequests;

        public void AddCreditRequest(CreditRequest creditRequest)
        {
            // For example, with a stored request holding line items 4 and 7, adding one with items
            // 7 and 9 throws because 7 is already taken, and the list is left unchanged.
            var lineItemIds = creditRequest.LineItems.Select(l => l.Id);
            if (CanAddCreditRequestWithLineItems(lineItemIds))
            {
                _creditRequests.Add(creditRequest);
            }
            else
            {
                throw new CreditRequestServiceException("Line item already exists.");
            }
        }

        public void RemoveCreditRequest(CreditRequest creditRequest)
        {
            // Membership uses the list's equality check for CreditRequest; a request not in the
            // list throws rather than being ignored.
            if (_creditRequests.Contains(creditRequest))
            {
                _creditRequests.Remove(creditRequest);
            }
            else
            {
                throw new CreditRequestServiceException("Credit request doesn't exists.");
            }
        }

        public bool ContainsLineItem(int lineItemId)
        {
            var lineItems = CreditRequests.SelectMany(cr => cr.LineItems)
                .Select(lineItem => lineItem.Id);
            var containsLineItemId = lineItems.Contains(lineItemId);

            return containsLineItemId;
        }

        public void ClearAll()
        {
            _creditRequests.Clear();
        }

        public async Task SubmitAllCreditRequests()
        {
            // ToList fixes the groups up front, so removing sent requests from _creditRequests
            // inside the loop cannot disturb the enumeration. For example, requests for invoices
            // A, B, A make two calls: one with the two requests for A and one with the single
            // request for B.
            var groupedCreditRequestsByInvoiceId = CreditRequests.GroupBy(
                cr => cr.InvoiceId,
                cr => cr,
                (key, items) => new
                {
                    InvoiceId = key,
                    CreditRequests = items
                }).ToList();

            foreach (var group in groupedCreditRequestsByInvoiceId)
            {
                // If a call fails, the exception ends the loop before ClearAll, so only requests
                // not yet sent stay in the list.
                await _managerService.SubmitCreditRequests(group.InvoiceId, group.CreditRequests).ConfigureAwait(false);
                foreach (var sent in group.CreditRequests)
                {
                    _creditRequests.Remove(sent);
                }
            }

            ClearAll();
        }

        private bool CanAddCreditRequestWithLineItems(IEnumerable<int> lineItemIds)
        {
            return lineItemIds != null && !lineItemIds.Any(id => ContainsLineItem(id));
        }
    }
}
