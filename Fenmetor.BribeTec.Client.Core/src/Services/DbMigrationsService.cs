/*
 * Runs one-time upgrades of the local SQLite store. Each migration is registered under a name.
 * ExecuteMigrations reads the MigrationHistory table, runs each migration whose name is not
 * recorded there, and records it with the current app version so it is skipped on later runs. The
 * returned flag tells the caller whether any migration ran in this call.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Exceptions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class DbMigrationsService : IDbMigrationsService
    {
        private readonly ISqliteRepository _userSqliteRepository;
        private readonly IAppVersionHelper _appVersionHelper;
        /// <summary>
        /// The keys are what MigrationHistory stores as Description, so renaming a key makes that
        /// migration run again on every device that recorded the old name.
        /// </summary>
        private readonly Dictionary<string, Func<Task>> userStoreMigrations = new Dictionary<string, Func<Task>>();


        public DbMigrationsService(ISqliteRepository sqliteRepository, IAppVersionHelper appVersionHelper)
        {
            _userSqliteRepository = sqliteRepository;
            _appVersionHelper = appVersionHelper;
            userStoreMigrations.Add("Migration11", Migration11Async);
            userStoreMigrations.Add("SecurityRolesMigration", SecurityRolesMigrationAsync);
            userStoreMigrations.Add("NavigationItemsCalendarsEnabled", NavigationItemsCalendarsAsync);
        }

        public async Task<bool> ExecuteMigrations()
        {
            var shouldExpireCache = false;
            var executedMigrations = await _userSqliteRepository.GetItemsAsync<MigrationHistory>().ConfigureAwait(false);
            foreach (var migration in userStoreMigrations)
            {
                // Matching is an exact, case-sensitive comparison of the recorded Description with
                // the key.
                if (executedMigrations.Any(x => x.Description.Equals(migration.Key)))
                {
                    continue;
                }

                // The history row is written only after the migration completes. If it throws,
                // nothing is recorded for it, so it runs again next time, while migrations
                // recorded earlier in this call stay recorded.
                await migration.Value().ConfigureAwait(false);

                var migrationHistory = new MigrationHistory
                {
                    AppVersion = _appVersionHelper.Version,
                    Description = migration.Key
                };

                await _userSqliteRepository.InsertItemAsync(migrationHistory).ConfigureAwait(false);

                shouldExpireCache = true;
            }

            return shouldExpireCache;
        }

        /// <summary>
        /// Drops eight tables and then stores an ApplicationVersion row with version 1.1.
        /// </summary>
        private async Task Migration11Async()
        {
            await _userSqliteRepository.DropTable<Location>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<Address>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<LocationOptions>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<Country>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<AbsenceRequest>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<AbsenceRequestDay>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<EmployeeTimeOffSummary>().ConfigureAwait(false);
            await _userSqliteRepository.DropTable<AbsenceReason>().ConfigureAwait(false);

            await _userSqliteRepository.InsertItemAsync(new ApplicationVersion { Version = "1.1" }).ConfigureAwait(false);
        }

        private async Task SecurityRolesMigrationAsync()
        {
        }

        private async Task NavigationItemsCalendarsAsync()
        {
        }
    }
}
