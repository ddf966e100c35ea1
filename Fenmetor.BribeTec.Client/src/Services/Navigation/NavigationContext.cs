/*
 * Stores and restores per-screen context objects as JSON through INavigationStore, keyed by
 * ContextType and the object's Id. A save updates an entry with the same Id among the recent
 * entries, or adds a new one, and stamps it with the current UTC time. Every read passes the store
 * an expiry window in minutes, taken from the customerSelectionExpired setting or 60 by default.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Services.Navigation
{
    public class NavigationContext : INavigationContext
    {
        #region Private Fields
        private readonly INavigationStore _navigationStore;
        private readonly IConfiguration _configuration;
        #endregion
        public NavigationContext(INavigationStore navigationStore, IConfiguration configuration)
        {
            _navigationStore = navigationStore;
            _configuration = configuration;
        }
        public async Task<T> GetViewContext<T>(ContextType contextType) where T : class
        {
            try
            {
                var context = await _navigationStore.GetViewContext(contextType, GetCustomerContextExpirationPeriod()).ConfigureAwait(false);
                // A missing context gives null. Any exception from the store or from JSON parsing
                // is also turned into null, so callers cannot tell an absent entry from an
                // unreadable one.
                return context == null ? null : JsonConvert.DeserializeObject<T>(context.ContextSerialized);
            }
            catch
            {
                return null;
            }
        }
        public async Task SaveViewContext<T>(T contextItem,ContextType contextType)
        {
            // An object that does not implement IContextObject keeps a null id, so it matches an
            // existing entry whose ContextObjectId is null. An IContextObject with no Id gets a
            // fresh Guid, which creates a new entry.
            string id = null;
            if (contextItem is IContextObject obj)
                id = obj.Id ?? Guid.NewGuid().ToString();

            // NoContext is rejected before the store is accessed.
            if (contextType == ContextType.NoContext)
                throw new NotSupportedException();

            var cachedContext = (await GetRecentlyAddedCachedContexts(contextType).ConfigureAwait(false)).
                FirstOrDefault(c => c.ContextObjectId == id) ?? new CachedContext { ContextObjectId = id, ContextType = contextType };
            // Reference loops are skipped instead of throwing, so a cyclic object graph is saved
            // with the repeated reference left out.
            cachedContext.ContextSerialized = JsonConvert.SerializeObject(contextItem, Formatting.None,
               new JsonSerializerSettings
               {
                   ReferenceLoopHandling = ReferenceLoopHandling.Ignore
               });

            // The same UTC time is written to both fields on every save, whether the entry is new
            // or reused.
            cachedContext.CustomerSelected = DateTime.UtcNow;
            cachedContext.TimeStamp = DateTime.UtcNow;
            await _navigationStore.SaveViewContext(cachedContext).ConfigureAwait(false);
        }

        public async Task<IEnumerable<TEntity>> RetrieveRecentlySelectedItems<TEntity>(ContextType contextType)
        {
            if (contextType == ContextType.NoContext)
                throw new NotSupportedException();

            var cachedContext = await GetRecentlyAddedCachedContexts(contextType).ConfigureAwait(false);
            // Deserialisation is deferred until the sequence is enumerated, so a bad entry throws
            // at that point. A null result from the store is passed through as null.
            return cachedContext?.Select(x=> JsonConvert.DeserializeObject<TEntity>(x.ContextSerialized));
        }

        private Task<IEnumerable<CachedContext>> GetRecentlyAddedCachedContexts(ContextType contextType)
        {
            return _navigationStore.GetItemsAsync(contextType, GetCustomerContextExpirationPeriod()
                );
        }

        private int GetCustomerContextExpirationPeriod()
        {
            // A missing or non-numeric setting falls back to 60. For example, "15" gives 15
            // minutes and "abc" gives 60.
            return int.TryParse(_configuration.GetString("customerSelectionExpired"), out var expirationMinutes) ? expirationMinutes : 60;
        }
    }
}
