namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;

    /// <summary>
    /// One entry of the navigation menu, seeded from the bundled menu tree and stored in SQLite.
    /// NavigationId names the descriptor that opens it; ProtonId the module that grants access.
    /// </summary>
    public class NavigationItem
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public CategoryType Category { get; set; }

        public int NavigationId { get; set; }

        public string ProtonId { get; set; }

        public string ChildViewIdentitifer { get; set; }

        public string NavigationParameter { get; set; }

        public string LocationNumber { get; set; }

        public bool IsEnabled { get; set; }

        [Ignore]
        public bool IsAuthorized { get; set; }

        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(NavigationItem))]
        public string ParentId { get; set; }

        [SQLiteNetExtensions.Attributes.ManyToOne(nameof(ParentId))]
        public NavigationItem Parent { get; set; }

        [SQLiteNetExtensions.Attributes.OneToMany(CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
        public List<NavigationItem> Children { get; set; } = new List<NavigationItem>();

        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(ExternalLink))]
        public string LinkId { get; set; }

        [SQLiteNetExtensions.Attributes.OneToOne(nameof(LinkId), CascadeOperations = SQLiteNetExtensions.Attributes.CascadeOperation.All)]
        public ExternalLink Link { get; set; }

        /// <summary>
        /// An item is open to the user when its module is authorised, or when one of its children is.
        /// </summary>
        public bool HasUserAccess()
        {
            return IsAuthorized || (Children?.Any(child => child.HasUserAccess()) ?? false);
        }
    }

    /// <summary>
    /// Per-platform link targets for one item, keyed by Id. Each platform field is set
    /// independently.
    /// </summary>
    public class ExternalLink
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Web { get; set; }

        public string Android { get; set; }

        public string IOS { get; set; }

        public string UWP { get; set; }
    }

    public static class NavigationItemExtensions
    {
        /// <summary>
        /// Sets IsAuthorized and returns it. A null module list denies access. Otherwise the item
        /// is authorised when some module's Id equals its ProtonId.
        /// </summary>
        public static bool Authorize(
            this NavigationItem navigationItem,
            List<Service.Module> authorizedModules)
        {
            navigationItem.IsAuthorized = authorizedModules != null && authorizedModules.Any(y => y.Id == navigationItem.ProtonId);

            return navigationItem.IsAuthorized;
        }
    }
}
