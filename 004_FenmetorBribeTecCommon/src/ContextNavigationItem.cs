using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common
{
    /// <summary>
    /// The header context of a page: the centre or the company (with its contact) the page is about.
    /// </summary>
    public class ContextNavigationItem
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string CountryDescription { get; set; }

        public string Icon { get; set; }

        public string LocationNumber { get; set; }

        public Account SelectedAccount { get; set; }

        public Contact AssociatedContact { get; set; }
    }
}
