namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using SQLite;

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
