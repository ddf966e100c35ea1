/*
 * Keeps one user account cached in memory over a SQLite repository, writing adds, deletes and
 * updates to both. AddAccount, DeleteAccount and GetAccountAsync first run InitializeAsync if it
 * has not yet completed, which loads the first stored UserAccount into the cache. Later reads come
 * from the cache unless a refresh is forced.
 */
#nullable enable

using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Services
{
    public class AccountStore : IAccountStore
    {
        private readonly ISqliteRepository _sqliteRepository;
        private bool _isInitialized;
        private UserAccount? _account;

        public AccountStore(ISqliteRepository sqliteRepository)
        {
            _sqliteRepository = sqliteRepository;
        }

        public async Task<bool> AddAccount(UserAccount item)
        {
            if (!_isInitialized)
            {
                await InitializeAsync().ConfigureAwait(false);
            }

            try
            {
                // The cache is assigned before the insert, so it still holds item when the insert
                // throws and false is returned.
                _account = item;
                await _sqliteRepository.InsertItemAsync(item).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> DeleteAccount()
        {
            if (!_isInitialized)
            {
                await InitializeAsync().ConfigureAwait(false);
            }

            try
            {
                await _sqliteRepository.DeleteAllItems<UserAccount>().ConfigureAwait(false);
                // Cleared only after the delete succeeds; on failure the cached account is kept
                // and false is returned.
                _account = null;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<UserAccount?> GetAccountAsync(bool forceRefresh)
        {
            if (!_isInitialized)
            {
                await InitializeAsync().ConfigureAwait(false);
            }

            // With forceRefresh on a store not yet initialized, the table is read twice: once by
            // InitializeAsync and again here.
            if (forceRefresh)
            {
                var accountItems = await _sqliteRepository.GetItemsAsync<UserAccount>().ConfigureAwait(false);
                // Only the first row counts; an empty table yields null.
                _account = accountItems.FirstOrDefault();
                return _account;
            }

            return _account;
        }

        public Task<UserAccount?> GetAccountAsync()
        {
            return GetAccountAsync(false);
        }

        public async Task InitializeAsync()
        {
            var accountItems = await _sqliteRepository.GetItemsAsync<UserAccount>().ConfigureAwait(true);
            _account = accountItems.FirstOrDefault();
            _isInitialized = true;
        }

        public async Task<bool> UpdateAccountAsync(UserAccount item)
        {
            // There is no try/catch here, so a repository exception propagates and leaves the
            // cache unchanged; this method never returns false.
            await _sqliteRepository.UpdateItemAsync(item).ConfigureAwait(false);
            _account = item;

            return true;
        }
    }
}
