/*
 * Builds a search result row for one account, copying its id, name, home location number, single
 * email and blocked flag, and one constructor also attaches a single contact row. ToAccount turns
 * the row back into a full Account by fetching it through the API by AccountId.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class AccountSearchResult : CustomerSearchResult
    {
        public AccountSearchResult()
        {
        }

        public AccountSearchResult(Account account)
        {
            // A null account yields a row with every property left at its default, including a
            // null Contacts list.
            if (account == null)
            {
                return;
            }

            AccountId = account.Id;
            AccountName = account.Name;
            AccountHomeLocationNumber = account.HomeLocationNumber;
            AccountEmails = new List<string> { account.Email };
            AccountIsBlocked = account.IsBlocked;
        }

        public AccountSearchResult(Account account, Service.Contact contact)
        {
            if (account == null)
            {
                return;
            }

            AccountId = account.Id;
            AccountName = account.Name;
            AccountHomeLocationNumber = account.HomeLocationNumber;
            AccountEmails = new List<string> { account.Email };
            AccountIsBlocked = account.IsBlocked;
            // The contact is passed straight to ContactSearchResult, which reads its fields, so it
            // must not be null here.
            Contacts = new List<ContactSearchResult> { new ContactSearchResult(contact) };
        }

        public List<ContactSearchResult> Contacts { get; set; }

        public TelemetryRootEventId TelemetryRootEventId { get; set; }

        public async System.Threading.Tasks.Task<Account> ToAccount(IApiService apiService)
        {
            return await apiService.GetAccount(AccountId).ConfigureAwait(false);
        }
    }
}
