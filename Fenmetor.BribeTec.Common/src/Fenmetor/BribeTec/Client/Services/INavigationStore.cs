/*
 * Navigation item store that also saves cached view contexts and reads them by ContextType,
 * subject to an expiration period. It can reset its items and authorize navigation items, either
 * against a given module list or without one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Client.Services
{
    public interface INavigationStore : IDataStore<NavigationItem>
    {
        Task<CachedContext> GetViewContext(ContextType contextType, int expirationPeriod);

        Task ResetItems();

        Task SaveViewContext(CachedContext cachedContext);

        Task<IEnumerable<CachedContext>> GetItemsAsync(ContextType contextType, int expirationPeriod);

        Task AuthorizeNavigationItems(List<Module> authorizedModules);

        Task AuthorizeNavigationItems();
    }
}
