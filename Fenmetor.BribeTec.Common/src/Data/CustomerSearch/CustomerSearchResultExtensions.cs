/*
 * Turns search results into Contact or Account objects. The async overloads fetch the full record
 * through IApiService by id. The plain overloads build a partial object from the fields the search
 * result already holds. Every overload returns null for a null result.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public static class CustomerSearchResultExtensions
    {
        /// <summary>
        /// The id lookup is left to apiService.GetContact. ConfigureAwait(false) keeps the
        /// continuation from resuming on the captured context, and apiService is only used when the
        /// result is non-null.
        /// </summary>
        public static async Task<Contact> ToContact(this ContactSearchResult contactSearchResult, IApiService apiService)
        {
            return contactSearchResult == null
                       ? null
                       : await apiService.GetContact(contactSearchResult.ContactId).ConfigureAwait(false);
        }

        /// <summary>
        /// Email takes the first listed address, or null when the list is null or empty. Properties
        /// the result does not provide stay at their defaults.
        /// </summary>
        public static Contact ToContact(this ContactSearchResult contactSearchResult)
        {
            return contactSearchResult == null
                       ? null
                       : new Contact
                             {
                                 Id = contactSearchResult.ContactId,
                                 FirstName = contactSearchResult.ContactFirstName,
                                 LastName = contactSearchResult.ContactLastName,
                                 Email = contactSearchResult.ContactEmails?.FirstOrDefault(),
                                 IsPrimary = contactSearchResult.IsPrimaryContact
                             };
        }

        public static async Task<Account> ToAccount(this AccountSearchResult accountSearchResult, IApiService apiService)
        {
            return accountSearchResult == null
                       ? null
                       : await apiService.GetAccount(accountSearchResult.AccountId).ConfigureAwait(false);
        }

        /// <summary>
        /// Built like the contact overload: the first email or null, and only the name, id, home
        /// location and blocked flag are copied.
        /// </summary>
        public static Account ToAccount(this AccountSearchResult accountSearchResult)
        {
            return accountSearchResult == null
                       ? null
                       : new Account
                             {
                                 Id = accountSearchResult.AccountId,
                                 Name = accountSearchResult.AccountName,
                                 HomeLocationNumber = accountSearchResult.AccountHomeLocationNumber,
                                 Email = accountSearchResult.AccountEmails?.FirstOrDefault(),
                                 IsBlocked = accountSearchResult.AccountIsBlocked,
                             };
        }
    }
}
