/*
 * Pairs a selected account with its associated contact, built either from full objects or from
 * search results. The location and country are read from the account on demand, and
 * FormattedDescription is always empty.
 */
using Fenmetor.BribeTec.Common.Data.Common;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;


namespace Fenmetor.BribeTec.Common.Data
{
    public class AccountContext : IContextObject
    {
        public AccountContext () { }

        public AccountContext (Account account, Contact contact)
        {
            SelectedAccount = account;
            AssociatedContact = contact;
        }

        public AccountContext(AccountSearchResult account, CustomerSearch.ContactSearchResult contact)
        {
            // String concatenation treats a null part as empty, so account "A1" and contact "C2"
            // give "A1C2", and a missing contact gives just "A1".
            Id = account?.AccountId + contact?.ContactId;

            SelectedAccount = account.ToAccount();

            AssociatedContact = contact.ToContact();
        }
        /// <summary>
        /// The constructor that takes an Account and a Contact leaves Id unset, and neither
        /// constructor sets Name.
        /// </summary>
        public Account SelectedAccount { get; set; }

        public Contact AssociatedContact { get; set; }

        public string Id { get; set; }

        public string LocationNumber => SelectedAccount?.HomeLocationNumber;

        public string Name { get; set; }

        public string FormattedDescription => string.Empty;
        public string CountryName => SelectedAccount?.CountryName;
    }
}
