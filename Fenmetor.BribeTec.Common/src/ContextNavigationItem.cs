using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common
{
    /// <summary>
    /// The header context of a page: the navigation item for the centre or the company (with its
    /// contact) the page is about.
    /// </summary>
    public class ContextNavigationItem : NavigationItem
    {
        public string CountryDescription { get; set; }

        public Account SelectedAccount { get; set; }

        public Contact AssociatedContact { get; set; }
    }
}
