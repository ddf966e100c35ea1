using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// The <see cref="IDbMigrationsService"/> implementation which is responsible for performing a number of required schema updates on the Navigation database:
    /// when updates are detected, the Navigation Repository will be updated as specified. The migration code will ensure it is only executed once.
    /// </summary>
    public class NavigationDbMigrationsService: IDbMigrationsService
    {
        /// Regular Fields

        /// <summary>
        /// The <see cref="ISqliteRepository"/> containing data from the Navigation database.
        /// </summary>
        private readonly ISqliteRepository _navStoreRepository;

        /// <summary>
        /// The <see cref="IAppVersionHelper"/> contianing information about the app version; required to determine if a database update is needed or not.
        /// </summary>
        private readonly IAppVersionHelper _appVersionHelper;

       /// <summary>
        /// The dictionary of schema updates which are need to execute; with each item being triggered by migrations within the array. Every update is described by an action that will be delegated for execution.  
        /// </summary>
        private readonly Dictionary<string, Func<Task>> navStoreMigrations = new Dictionary<string, Func<Task>> { };

        /// <summary>
        /// initialize the <see cref="NavigationDbMigrationsService" /> class
        /// </summary>
        /// <param name="navStoreRepository">The <see cref="ISqliteRepository"/> containing data from the Navigation database.</param>
        /// <param name="appVersionHelper">The <see cref="IAppVersionHelper"/> contianing information about the app version.</param>
        public NavigationDbMigrationsService(ISqliteRepository navStoreRepository, IAppVersionHelper appVersionHelper)
        {
            _navStoreRepository = navStoreRepository;
            _appVersionHelper = appVersionHelper;
        }

        /// <summary>
        /// Executes the sql migrations.
        /// </summary>
        public async Task<bool> ExecuteMigrations()
        {
            bool shouldExpireCache = false;

            // Dictionary.Add throws on a duplicate key, so a second call on the same instance
            // throws here; each migration key must stay unique and unchanged once shipped, because
            // it is the Description matched against the history table.
            navStoreMigrations.Add("Migration11", Migration11Async);
            navStoreMigrations.Add("SecurityRolesMigration", SecurityRolesAsync);
            navStoreMigrations.Add("NavigationItemsCalendarsEnabled", NavigationItemsCalendarsAsync);

            // Retrieve the migrations history
            IEnumerable<MigrationHistory> executedMigrations = await _navStoreRepository.GetItemsAsync<MigrationHistory>().ConfigureAwait(false);

            // Perform all missing DB migrations 
            foreach (var migration in navStoreMigrations)
            {
                // If the migration has already been executed, then don't execute it again
                if (executedMigrations.Any(x => x.Description.Equals(migration.Key)))
                {
                    // Matching is by exact, case-sensitive Description, so renaming a key makes
                    // that migration run again.
                    continue;
                }

                // Execute the migration
                await migration.Value().ConfigureAwait(false);

                // Update the migration history
                await _navStoreRepository.InsertItemAsync(new MigrationHistory() { AppVersion = _appVersionHelper.Version, Description = migration.Key }).ConfigureAwait(false);

                // Set only when at least one migration ran; if a migration throws, its history row
                // is never written, so it is retried on the next run.
                shouldExpireCache = true;
            }

            // False when every migration was already recorded, including on every run after the
            // first successful one.
            return shouldExpireCache;
        }

        /// <summary>
        /// Executes the Migration11 async.
        /// </summary>
        private async Task Migration11Async()
        {
            // Drop the cached context and nav tables
            await _navStoreRepository.DropTable<CachedContext>().ConfigureAwait(false);
            // NavigationItem is dropped here and again by the later migrations; on a fresh store
            // all three run in one pass, so the table is dropped up to three times.
            await _navStoreRepository.DropTable<NavigationItem>().ConfigureAwait(false);
            // Runs without ConfigureAwait(false), unlike the calls around it, so it resumes on the
            // captured context.
            await _navStoreRepository.InsertItemAsync<ApplicationVersion>(new ApplicationVersion { Version = "1.1" });
        }

        /// <summary>
        /// Executes the SecurityRoles async.
        /// </summary>
        private async Task SecurityRolesAsync()
        {
            // Drop the navigation items cache
            await _navStoreRepository.DropTable<NavigationItem>().ConfigureAwait(false);
        }

        /// <summary>
        /// Executes the NavigationItemsCalendarsAsync async.
        /// </summary>
        private async Task NavigationItemsCalendarsAsync()
        {
            // Drop the navigation items cache
            await _navStoreRepository.DropTable<NavigationItem>().ConfigureAwait(false);
        }
    }
}
