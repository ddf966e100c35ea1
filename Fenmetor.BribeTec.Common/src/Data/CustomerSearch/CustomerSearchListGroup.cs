/*
 * Holds one named group of search rows and places each primary contact first via Insert at 0, so a
 * later primary ends up ahead of earlier ones, while other contacts append in arrival order.
 */
using System.Collections.ObjectModel;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class CustomerSearchListGroup : ObservableCollection<CustomerSearchResult>
    {
        public string Name { get; set; }

        public string ShortName { get; set; }

        public CustomerSearchResult Item { get; set; }

        public void AddContact(ContactSearchResult contact)
        {
            if (contact.IsPrimaryContact)
            {
                Insert(0, contact);
            }
            else
            {
                Add(contact);
            }
        }
    }
}
