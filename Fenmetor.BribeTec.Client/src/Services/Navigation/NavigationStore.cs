/*
 * Keeps the app's navigation menu and cached view contexts in a local SQLite store, with an
 * in-memory list of navigation items for reads. The constructor starts InitializeAsync, which
 * creates tables, runs migrations, reseeds items from an embedded JSON resource when the app
 * version changes, and loads them into _items. The navigation item methods await that same task
 * before using the list, so callers can use the store right after construction. Authorization is
 * applied to the in-memory items from the last supplied module list. View contexts are read and
 * pruned directly in the database.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Module = Fenmetor.BribeTec.Common.Data.Service.Module;

namespace Fenmetor.BribeTec.Client.Services.Navigation
{
	public class NavigationStore : INavigationStore, IDataStore<NavigationItem>
	{
		private const string NavigationItemsUpdatedInAppVersionKey = "NavigationItemsUpdatedInAppVersionKey";
		private readonly ISqliteRepository _sqliteRepository;
		private readonly IDbMigrationsService _dbMigrationsService;
		private readonly IJsonReader _jsonReader;
		private readonly ISettingsService _preferencesService;
		private readonly IAppVersionHelper _appVersionHelper;
		/// <summary>
		/// Single initialization task shared by the item methods; awaiting a finished task just
		/// returns, so later calls cost nothing extra.
		/// </summary>
		private readonly Task _initialized;
		/// <summary>
		/// In-memory copy of the stored navigation items; null until RefreshItems has run.
		/// </summary>
		private List<NavigationItem> _items;
		/// <summary>
		/// Last module list passed to AuthorizeNavigationItems, reused when that method is called
		/// with null.
		/// </summary>
		private List<Module> _authorizedModules;

		public NavigationStore(ISqliteRepository sqliteRepository, IDbMigrationsService dbMigrationsService, IJsonReader jsonReader, ISettingsService preferencesService, IAppVersionHelper appVersionHelper)
		{
			_sqliteRepository = sqliteRepository;
			_dbMigrationsService = dbMigrationsService;
			_jsonReader = jsonReader;
			_preferencesService = preferencesService;
			_appVersionHelper = appVersionHelper;
			_initialized = InitializeAsync();
			Task.Run(() => _initialized);
		}

		public async Task AddItemAsync(NavigationItem item)
		{
			await _initialized.ConfigureAwait(false);
			await _sqliteRepository.InsertItemAsync(item).ConfigureAwait(false);
			// The cache is only extended when it has been loaded.
			_items?.Add(item);
		}

		public async Task UpdateItemAsync(NavigationItem item)
		{
			await _initialized.ConfigureAwait(false);
			await _sqliteRepository.UpdateItemAsync(item).ConfigureAwait(false);
		}

		public async Task DeleteItemAsync(NavigationItem item)
		{
			await _initialized.ConfigureAwait(false);
			await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);
			_items?.Remove(item);
		}

		public async Task<NavigationItem> GetItemAsync(string id)
		{
			await _initialized.ConfigureAwait(false);
			return _items?.Where(x => x.Id.Equals(id))?.FirstOrDefault();
		}

		public Task<IEnumerable<NavigationItem>> GetItemsAsync()
		{
			return GetItemsAsync(false);
		}

		/// <summary>
		/// A forced refresh reloads the list from the database and then reapplies the stored
		/// modules to it.
		/// </summary>
		public async Task<IEnumerable<NavigationItem>> GetItemsAsync(bool forceRefresh)
		{
			await _initialized.ConfigureAwait(false);
			if (forceRefresh)
			{
				await RefreshItems().ConfigureAwait(false);
				await AuthorizeNavigationItems().ConfigureAwait(false);
			}
			return _items;
		}

		public async Task<IEnumerable<NavigationItem>> GetItemsAsync(string category)
		{
			await _initialized.ConfigureAwait(false);
			// Matches the category by its ToString text and keeps only top-level items, those with
			// no Parent.
			return _items.Where(x => x.Category.ToString().Equals(category) && x.Parent == null);
		}

		public async Task InitializeAsync()
		{
			// These two tables are created before migrations run; the other tables are created
			// after them.
			await _sqliteRepository.CreateTable<ApplicationVersion>().ConfigureAwait(false);
			await _sqliteRepository.CreateTable<MigrationHistory>().ConfigureAwait(false);

			await _dbMigrationsService.ExecuteMigrations().ConfigureAwait(false);

			await _sqliteRepository.CreateTable<ExternalLink>().ConfigureAwait(false);
			await _sqliteRepository.CreateTable<NavigationItem>().ConfigureAwait(false);
			await _sqliteRepository.CreateTable<CachedContext>().ConfigureAwait(false);

			var navigationItemsUpdatedInAppVersion = _preferencesService.GetValue(NavigationItemsUpdatedInAppVersionKey, string.Empty);

			// The stored marker has the form "Version (Build)", so a change in either reseeds; on
			// first run the stored empty default never matches.
			var currentAppVersion = $"{_appVersionHelper.Version} ({_appVersionHelper.Build})";
			if (navigationItemsUpdatedInAppVersion != currentAppVersion)
			{
				// Stored items and links are wiped before reseeding, so entries no longer in the
				// JSON do not survive an upgrade.
				await _sqliteRepository.DeleteAllItems<NavigationItem>().ConfigureAwait(false);
				await _sqliteRepository.DeleteAllItems<ExternalLink>().ConfigureAwait(false);
				await SeedViewMetadata().ConfigureAwait(false);

				// The marker is written only after seeding finishes, so an interrupted seed is
				// retried on the next start.
				_preferencesService.AddOrUpdateValue(NavigationItemsUpdatedInAppVersionKey, currentAppVersion);
			}

			await RefreshItems().ConfigureAwait(false);
		}

		public async Task SeedViewMetadata()
		{
            var items = JsonConvert.DeserializeObject<List<NavigationItem>>(GetNavigationItemsJson());
            var childItems = new List<NavigationItem>();

			// Only one level of Children is gathered here; grandchildren are not added to
			// childItems.
			var itemsWithChildren = items.Where(x => x.Children?.Any() == true);
            foreach (var item in itemsWithChildren)
            {
                childItems.AddRange(item.Children);
            }

			// Links go in first, then top-level items, then children, each group ordered by Id.
			await _sqliteRepository.InsertOrUpdateItemsAsync(items.Select(item => item.Link).Where(link => link != null)).ConfigureAwait(false);
			await _sqliteRepository.InsertOrUpdateItemsAsync(items.OrderBy(item => item.Id)).ConfigureAwait(false);
			await _sqliteRepository.InsertOrUpdateItemsAsync(childItems.OrderBy(item => item.Id)).ConfigureAwait(false);
		}

		public async Task<CachedContext> GetViewContext(ContextType contextType, int expirationPeriod)
		{
			return (await GetItemsAsync(contextType, expirationPeriod).ConfigureAwait(false))?.FirstOrDefault();
		}

		public async Task<IEnumerable<CachedContext>> GetItemsAsync(ContextType contextType, int expirationPeriod)
		{
			// Contexts of the given type, newest TimeStamp first, so GetViewContext returns the
			// most recent one.
			var items = (await _sqliteRepository.GetItemsAsync<CachedContext>().ConfigureAwait(false))?.Where(item => item.ContextType == contextType)?.OrderByDescending(item => item.TimeStamp).ToList();

			if (items != null && contextType == ContextType.Customer)
			{
				// Walks the list backwards so removing an entry does not shift the ones still to
				// visit. Example: CustomerSelected at 10:00 with expirationPeriod 30 expires at
				// 10:30 UTC and is deleted from both the database and the list after that.
				for (var itemIndex = items.Count; itemIndex > 0; itemIndex--)
				{
					var customerContext = items[itemIndex - 1];
					var customerContextExpirationDate = customerContext?.CustomerSelected.AddMinutes(expirationPeriod);

					if (customerContextExpirationDate != null && customerContextExpirationDate < DateTime.UtcNow)
					{
						await _sqliteRepository.DeleteItemAsync(customerContext).ConfigureAwait(false);
						items.Remove(customerContext);
					}
				}
			}
			return items;
		}

		public async Task SaveViewContext(CachedContext cachedContext)
		{
			if (cachedContext.ContextType == ContextType.Centre)
			{
				var existingContext = (await _sqliteRepository.GetItemsAsync<CachedContext>().ConfigureAwait(false))?
					.Where(x => x.ContextType == ContextType.Centre)
					.OrderBy(x => x.TimeStamp);

				// Pruning runs only with more than two stored Centre contexts and when the new
				// one's object is not among them. Example: four existing are ordered oldest first,
				// Take(2) deletes the two oldest, and the insert below leaves three.
				if (existingContext?.Count() > 2 && !existingContext.Any(x => x.ContextObjectId == cachedContext.ContextObjectId))
				{
					foreach (var outdated in existingContext?.Take(existingContext.Count() - 2))
					{
						await _sqliteRepository.DeleteItemAsync(outdated).ConfigureAwait(false);
					}
				}

				// Saving a Centre context discards every Customer context, so no customer choice
				// carries over.
				var existingCustomerContext = (await _sqliteRepository.GetItemsAsync<CachedContext>().ConfigureAwait(false))?.Where(x => x.ContextType == ContextType.Customer);

				if (existingCustomerContext != null)
				{
					foreach (var customerContext in existingCustomerContext)
					{
						await _sqliteRepository.DeleteItemAsync(customerContext).ConfigureAwait(false);
					}
				}
			}

			// Inserts or replaces the context whether or not it is a Centre one.
			await _sqliteRepository.InsertOrUpdateAsync(cachedContext).ConfigureAwait(false);
		}

		public async Task ResetItems()
		{
			// Resets navigation and all cached contexts, then reseeds, reloads and reauthorizes in
			// that order, since authorization needs the reloaded list.
			await _sqliteRepository.DeleteAllItems<NavigationItem>().ConfigureAwait(false);
			await _sqliteRepository.DeleteAllItems<CachedContext>().ConfigureAwait(false);
			await SeedViewMetadata().ConfigureAwait(false);
			await RefreshItems().ConfigureAwait(false);
			await AuthorizeNavigationItems().ConfigureAwait(false);
		}

		public Task AuthorizeNavigationItems()
		{
			return AuthorizeNavigationItems(null);
		}

		public async Task AuthorizeNavigationItems(List<Module> authorizedModules)
		{
			await _initialized.ConfigureAwait(false);

			if (authorizedModules != null)
			{
				_authorizedModules = authorizedModules;
			}

			// With no loaded items or no module list ever supplied, the method returns without
			// doing anything.
			if (_items == null || _authorizedModules == null)
			{
				return;
			}

			// Walks parents before their children, depth first, so nested items are authorized
			// too.
			var items = _items.Flatten(x => x.Children);

			foreach (var item in items)
			{
				item.Authorize(_authorizedModules);
			}
		}

		private string GetNavigationItemsJson()
		{
			string resourceName = "Fenmetor.BribeTec.Client.Resources.NavigationItems.json";
			Assembly assembly = typeof(NavigationStore).GetTypeInfo().Assembly;

			return _jsonReader.RetrieveJsonFromResources(resourceName, assembly);
		}

		private async Task RefreshItems()
		{
			var items = await _sqliteRepository.GetItemsAsync<NavigationItem>().ConfigureAwait(true);
			_items = items?.ToList();
		}
	}

	public static class NavigationStoreExtensions
	{
		/// <summary>
		/// Yields each item and then, recursively, its descendants in depth-first order;
		/// childrenSelector must return a sequence, not null, for each item.
		/// </summary>
		public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childrenSelector)
		{
			foreach (T item in source)
			{
				yield return item;
				foreach (T child in childrenSelector(item).Flatten(childrenSelector))
				{
					yield return child;
				}
			}
		}
	}
}
