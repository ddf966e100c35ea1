/*
 * Keeps the navigation items the user has access to, dropping any whose matching descriptor is not
 * authorized.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    public static class AuthenticationHelper
    {
        public static IEnumerable<NavigationItem> FilterAccessibleItems(IEnumerable<NavigationItem> items, IEnumerable<INavigationItemDescriptor> descriptors)
        {
            // Only the first descriptor with the item's NavigationId is consulted, and an item
            // with no descriptor passes.
            return items.Where(item => item.HasUserAccess()).Where(item => descriptors.FirstOrDefault(x => x.Id == item.NavigationId)?.IsAuthorized ?? true);
        }
    }
}
