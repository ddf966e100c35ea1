using Fenmetor.BribeTec.Common.Data.Billing;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Holds credit requests in memory until they are submitted together.
    /// </summary>
    public interface ICreditRequestService
    {
        /// <summary>
        /// Returns all the cache credit requests
        /// </summary>
        IEnumerable<CreditRequest> CreditRequests { get; }
        /// <summary>
        /// Add new credit request
        /// </summary>
        /// <param name="creditRequest">the credit request to add</param>
        void AddCreditRequest(CreditRequest creditRequest);
        /// <summary>
        /// Removes credit request item
        /// </summary>
        /// <param name="creditRequest">The credit request item to be removed</param>
        void RemoveCreditRequest(CreditRequest creditRequest);
        /// <summary>
        /// Check if contains a a specific currency request
        /// </summary>
        /// <param name="lineItemId">The line item id present in the credit request object</param>
        /// <returns>True - if there is one request, false otherwise</returns>
        bool ContainsLineItem(int lineItemId);
        /// <summary>
        /// Clears all the cached requests
        /// </summary>
        void ClearAll();
        /// <summary>
        /// Sends all the credit requests to the API
        /// </summary>
        /// <returns>Asynchronous task</returns>
        Task SubmitAllCreditRequests();
    }
}
