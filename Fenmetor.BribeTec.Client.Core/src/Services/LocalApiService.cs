/*
 * Serves the app's authorization and API interfaces from a local SQLite repository, not from a
 * server. The calls it can answer read or rewrite local tables, and the rest throw
 * NotSupportedException or NotImplementedException. Construction blocks on
 * CreateOrUpdateInitialTables, which creates two version tables, runs migrations, resets the
 * static cache date when they ran, and then creates the data tables. Most reads load a whole table
 * with GetItemsAsync and filter it in memory with LINQ, so many results are deferred queries over
 * the loaded rows. Writes either replace a table (delete all rows, then insert) or update single
 * rows, and records made locally get ids starting with PENDING. CurrentUser, User and AuthToken
 * are shared in-memory state: the absence filters need CurrentUser set first, and LogOut resets
 * the tables before it clears both users and sends UserLoggedOutEvent.
 */
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Geolocation;
using Fenmetor.BribeTec.Common.Data.LogTask;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Ticket = Fenmetor.BribeTec.Common.Data.Tickets.Ticket;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// Offline implementation of the authorization and API services, backed by the local SQLite
    /// repository. Operations that need the server throw NotSupportedException or
    /// NotImplementedException. The rest read or replace local tables.
    /// </summary>
    public class LocalApiService : IAuthorizationService, IApiService
    {
        /// <summary>
        /// Optional reader taken from the constructor. It stays null when the caller leaves the
        /// argument out.
        /// </summary>
        private readonly IJsonReader _jsonReader = null;
        /// <summary>
        /// The fixed text that ApiType returns for this implementation.
        /// </summary>
        private const string ApiService = "LocalApiStore";
        /// <summary>
        /// Every local read and write in this class goes through this repository. Most reads fetch
        /// a whole table and filter the rows in memory.
        /// </summary>
        private readonly ISqliteRepository _sqliteRepository;
        /// <summary>
        /// Used only by LogOut, which clears the navigation items after the local tables have been
        /// reset.
        /// </summary>
        private readonly INavigationStore _navigationStore;
        /// <summary>
        /// Holds StaticCacheDate in the StaticCache group. ResetAllTables does not touch this
        /// value, so it outlives a logout.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Optional dependency. It is null when the caller does not supply one.
        /// </summary>
        private readonly IAppVersionHelper _appVersionHelper;

        /// <summary>
        /// Called once per CreateOrUpdateInitialTables run. Its boolean result decides whether
        /// StaticCacheDate goes back to DateTime.MinValue.
        /// </summary>
        private readonly IDbMigrationsService _dbMigrationsService;

        /// <summary>
        /// Only the repository, navigation store, settings service and migrations service are
        /// required. The JSON reader and version helper default to null.
        /// </summary>
        public LocalApiService(ISqliteRepository sqliteRepository, INavigationStore navigationStore,
            ISettingsService settingsService, IDbMigrationsService dbMigrationsService,
            IJsonReader jsonReader = null, IAppVersionHelper appVersionHelper = null)
        {
            // The fields are assigned before CreateOrUpdateInitialTables runs at the end of the
            // constructor, because that method uses the repository, the migrations service and,
            // through StaticCacheDate, the settings service.
            _sqliteRepository = sqliteRepository;
            _navigationStore = navigationStore;
            _settingsService = settingsService;
            _appVersionHelper = appVersionHelper;
            _dbMigrationsService = dbMigrationsService;
            _jsonReader = jsonReader;

            // The constructor blocks until the tables and migrations are ready, so every later
            // call can assume its table exists.
            CreateOrUpdateInitialTables().Wait();
        }

        #region Booking Parking

        /// <summary>
        /// None of the parking and inventory calls in this region is async, so each exception is
        /// thrown at the call itself, before any task is returned. Some carry a message and some do
        /// not.
        /// </summary>
        public Task<PinAssignmentDto> GetWorldKeyPin(string userId, string locationId)
        {
            throw new NotSupportedException();
        }

        public Task<PinAssignmentDto> RequestNewWorldKeyPin(string userId, string locationNumber)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<InventoryDto>> GetCentreInventories(string centreNumber, DateTime fromDate,
            DateTime toDate, int productTypeId = -1, bool includeBooked = true)
        {
            throw new NotSupportedException("This method is not supported!");
        }

        public Task<IEnumerable<InventoryDto>> GetAllCentreInventories(string centreNumber, DateTime fromDate,
            DateTime toDate, int[] productTypeIds = null)
        {
            throw new NotSupportedException();
        }

        public Task<InventoryDto> GetInventory(int inventoryId)
        {
            throw new NotSupportedException();
        }

        public Task<InventoryDto> GetParkingInventory(string locationNumber, DateTime from, DateTime to, int pageDepth)
        {
            throw new NotSupportedException("This method is not supported!");
        }

        #endregion

        #region Team Schedule

        /// <summary>
        /// Loads every stored absence request, then keeps those whose EmployeeNumber equals
        /// CurrentUser.EmployeeId. CurrentUser must be set before the call, for example by
        /// GetCurrentlySignedInUserDetailsAsync, because the filter reads it for each row.
        /// </summary>
        public async Task<IEnumerable<AbsenceRequest>> GetEmployeeAbsenceRequests(Continuation token)
        {
            var leads = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            // A null table gives an empty sequence, not null, so callers can enumerate the result
            // directly.
            if (leads == null)
                return Enumerable.Empty<AbsenceRequest>();
            // leads now holds the filtered query, which is still deferred. It runs when Skip and
            // Take or ToList enumerate it below.
            leads = leads.Where(item => item.EmployeeNumber == CurrentUser.EmployeeId);

            // Paging is zero-based. For example, NextPage 2 and PageSize 20 skip 40 rows and
            // return rows 41 to 60. A null token returns every row for the user.
            return token != null ? leads.Skip(token.NextPage * token.PageSize).Take(token.PageSize).ToList() : leads.ToList();
        }

        /// <summary>
        /// Unlike the paged overload, this one also requires a non-empty Status and ReferenceId and
        /// a date window. It returns a List.
        /// </summary>
        public async Task<List<AbsenceRequest>> GetEmployeeAbsenceRequests(DateTime? fromDate, DateTime? toDate)
        {
            var absenceRequests = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            // Both the start and the end must fall inside the range, so a request that overlaps a
            // bound is excluded. If either bound is null, the lifted comparisons are false and the
            // result is empty. Rows without a Status or ReferenceId are left out.
            var requests = absenceRequests.Where(item =>
                item.EmployeeNumber == CurrentUser.EmployeeId &&
                !string.IsNullOrEmpty(item.Status) && !string.IsNullOrEmpty(item.ReferenceId) &&
                item.StartDate >= fromDate && item.StartDate <= toDate &&
                item.EndDate >= fromDate && item.EndDate <= toDate);

            // ToList runs the filter once, so the caller gets the rows as they were at call time.
            return requests.ToList();
        }

        /// <summary>
        /// StartDate.Value is read only for rows that pass the Status, ReferenceId and employee
        /// checks, because &amp;&amp; stops at the first false condition. Those rows must have a
        /// StartDate.
        /// </summary>
        public async Task<IEnumerable<AbsenceRequest>> GetAbsenceRequestsForDay(DateTime date)
        {
            var absenceRequests = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            // Days are compared as UTC calendar dates. Only the start day is checked, so later
            // days of a multi-day request do not match.
            var requests = absenceRequests.Where(item => !string.IsNullOrEmpty(item.Status) && !string.IsNullOrEmpty(item.ReferenceId) &&
                                                          item.EmployeeNumber == CurrentUser.EmployeeId &&
                                                         DateTimeHelper.AsUtc(item.StartDate.Value).Date == DateTimeHelper.AsUtc(date).Date);
			return requests.ToList();
        }

        /// <summary>
        /// Day rows are matched on AbsenceRequestId. A null table gives null. The Where is
        /// deferred, so the filter runs when the caller enumerates it.
        /// </summary>
        public async Task<IEnumerable<AbsenceRequestDay>> GetAbsenceRequestDays(string absenceRequestId)
        {
            var absenceRequestDays = await _sqliteRepository.GetItemsAsync<AbsenceRequestDay>().ConfigureAwait(false);
            return absenceRequestDays?.Where(x => x.AbsenceRequestId == absenceRequestId);
        }

        public async Task<AbsenceRequest> RegisterEmployeeTimeOff(AbsenceRequest request)
        {
            // Because SQLite net doesn't have async insert we will generate an unique id, so we could update the row. So in case something goes wrong
            // we will have the local request row created, then a pending request for that row that will be cancelled if something goes wrong.
            if ((string.IsNullOrEmpty(request.Id)))
                request.Id = "PENDING" + Guid.NewGuid().ToString();
            // The day rows are written before the request row itself.
            if (request.Days != null)
            {
                // The days are inserted as given. This loop does not set their AbsenceRequestId,
                // and GetAbsenceRequestDays and DeleteConsolidatedRequest find days by that field,
                // so the caller has to fill it in beforehand.
                foreach (var day in request.Days)
                {
                    await _sqliteRepository.InsertItemAsync(day).ConfigureAwait(false);
                }
            }
            // The request row is written after its days, under the Id chosen above. The same
            // instance is returned, so the caller sees the PENDING id.
            await _sqliteRepository.UpdateItemAsync(request).ConfigureAwait(false);
            return request;
        }

        public async Task UpdateAllUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests)
        {
	        // Local requests missing from the incoming set are deleted, using AbsenceRequest
	        // equality. The incoming ones are then written. A null local table is treated as
	        // empty.
	        var local = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            // Deletions finish before the incoming rows are written at the end of the method. The
            // incoming sequence is searched once for every local row.
            foreach (var item in local ?? Enumerable.Empty<AbsenceRequest>())
            {
                if (!absenceRequests.Contains(item))
                {
                    await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);
                }
            }
            // Every incoming request is written, whether or not it was already stored locally.
            await _sqliteRepository.UpdateItemsAsync(absenceRequests).ConfigureAwait(false);
        }

        public async Task<IEnumerable<AbsenceRequest>> UpdateUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests)
        {
            // Null or empty input returns null and leaves local data untouched.
            if (absenceRequests == null || !absenceRequests.Any())
            {
                return null;
            }

            //Cleanup synced absence requests and temporary reference
            var existingRequests = (await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false))
                ?.Where(x => absenceRequests.Any(y => y.Id == x.ReferenceId));

            // The pending sync records are read once, before the filter, and reused for every
            // candidate row.
            var syncronizationObjects = await GetLocalNotSyncedData().ConfigureAwait(false);

            // A local request is kept while a pending sync record still refers to its ReferenceId,
            // so work that has not been sent is not lost.
            var itemsToRemove = existingRequests.Where(request =>
                !syncronizationObjects.Any(sync => sync.BookTimeOffSync == request.ReferenceId));
            // Example: local rows L1 (ReferenceId R1) and L2 (ReferenceId R2), incoming requests
            // R1 and R2, and one sync record whose BookTimeOffSync is R2. L1 is deleted and L2
            // stays until that sync record is gone.
            foreach (var item in itemsToRemove)
            {
                await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);
            }

            // The incoming requests are written after the cleanup, and the same sequence is
            // returned unchanged.
            await _sqliteRepository.UpdateItemsAsync(absenceRequests).ConfigureAwait(false);

            return absenceRequests;
        }

        public async Task UpdateAbsenceRequest(AbsenceRequest request, string requestId)
        {
            // request carries the server-side values, and requestId is the id the local row is
            // known by. A null or empty table returns without changing anything.
            var existingRequests = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            if (existingRequests == null || !existingRequests.Any())
                return;

            // Every row that matches is handled, so one call can delete one row and relink
            // another.
            foreach (var localRequest in existingRequests)
            {
                // A request is matched by its own Id or by its ReferenceId. A match on Id deletes
                // the request and its days. A match on ReferenceId relinks the request to the new
                // server id and reason.
                if (localRequest.ReferenceId != requestId && localRequest.Id != requestId)
                {
                    continue;
                }

                if (localRequest.Id == requestId)
                {
                    // DeleteConsolidatedRequest removes the day rows whose AbsenceRequestId equals
                    // requestId, then this request row.
                    await DeleteConsolidatedRequest(requestId, localRequest).ConfigureAwait(false);
                }
                else
                {
                    // ReferenceId now holds request.Id. A later UpdateUserAbsenceRequests call can
                    // match this row against an incoming request with that Id and delete it once
                    // nothing pending refers to it.
                    localRequest.ReferenceId = request.Id;
                    localRequest.ReasonId = request.ReasonId;
                    localRequest.LocalReasonId = request.LocalReasonId;
                    localRequest.ReasonMessage = request.ReasonMessage;

                    await _sqliteRepository.UpdateItemAsync(localRequest).ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// Deletes the request row only. Its day rows stay, unlike in DeleteConsolidatedRequest.
        /// </summary>
        public async Task RemoveAbsenceRequest(AbsenceRequest request)
        {
            await _sqliteRepository.DeleteItemAsync(request).ConfigureAwait(false);

        }

        public async Task<List<AbsenceRequest>> GetTeamAbsenceRequests(DateTime? dateTime)
        {
            var localItems = await _sqliteRepository.GetItemsAsync<AbsenceRequest>().ConfigureAwait(false);
            // The date argument is not used. Every stored request is returned, for all employees.
            return localItems.ToList();
        }

        /// <summary>
        /// Each given request is written and nothing is deleted, so stored rows missing from the
        /// list remain.
        /// </summary>
        public async Task UpdateTeamAbsenceRequests(List<AbsenceRequest> userAbsenceRequests)
        {
            await _sqliteRepository.UpdateItemsAsync(userAbsenceRequests).ConfigureAwait(false);
        }

        private async Task DeleteConsolidatedRequest(string requestId, AbsenceRequest localRequest)
        {
            // The days are deleted before their parent request.
            var days = (await _sqliteRepository.GetItemsAsync<AbsenceRequestDay>().ConfigureAwait(false))
                ?.Where(x => x.AbsenceRequestId == requestId);
            // The Any check skips the loop both when there are no matching days and when the table
            // query returned null.
            if (days?.Any() == true)
            {
                foreach (var day in days)
                {
                    await _sqliteRepository.DeleteItemAsync(day).ConfigureAwait(false);
                }
            }
            await _sqliteRepository.DeleteItemAsync(localRequest).ConfigureAwait(false);
        }

        #endregion

        #region Authorization

        /// <summary>
        /// Set by AuthenticateUserAsync from the first stored account, and otherwise only by
        /// callers. LogOut clears User and CurrentUser but does not assign this property.
        /// </summary>
        public string AuthToken { get; set; }

        /// <summary>
        /// Set by GetCurrentlySignedInUserDetailsAsync and cleared by LogOut. The absence request
        /// filters read CurrentUser.EmployeeId, so they need this to be non-null.
        /// </summary>
        public UserInfo CurrentUser { get; set; }

        /// <summary>
        /// Both accessors throw, so even reading this property while this service is active raises
        /// NotSupportedException.
        /// </summary>
        public DateTime IsUserValidCheckDate
        {
            get => throw new NotSupportedException();

            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Same as IsUserValidCheckDate: getting or setting this flag throws.
        /// </summary>
        public bool IsUserAuthenticating
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public async Task<UserAccount> AuthenticateUserAsync()
        {
            // The result comes only from the stored UserAccount table. The first row, in the order
            // the repository returns them, is treated as the signed-in account.
            var accountItems = await _sqliteRepository.GetItemsAsync<UserAccount>().ConfigureAwait(false);
            var userAccount = accountItems?.FirstOrDefault();
            // The token comes from the first stored account and is null when no account is stored.
            AuthToken = userAccount?.AccessToken;
            return userAccount;
        }

        /// <summary>
        /// The account written here is what AuthenticateUserAsync later reads back as the first
        /// row.
        /// </summary>
        public async Task UpdateUserAccount(UserAccount account)
        {
            await _sqliteRepository.UpdateItemAsync(account).ConfigureAwait(false);
        }

        /// <summary>
        /// The order matters. Local data and navigation items are cleared, then the in-memory user
        /// state, and only then is the logout event sent. Listeners therefore see an empty store.
        /// </summary>
        public async Task LogOut()
        {
            await ResetAllTables().ConfigureAwait(false);
            await _navigationStore.ResetItems().ConfigureAwait(false);
            // User and CurrentUser are both cleared, because other methods read each of them
            // separately.
            User = null;
            CurrentUser = null;

            // The message is sent through Xamarin.Forms MessagingCenter with the text
            // UserLoggedOutEvent as its name, so subscribers must register for that exact name.
            MessagingCenter.Send(new UserLoggedOutEvent(), "UserLoggedOutEvent");
        }

        public async Task<UserInfo> GetCurrentlySignedInUserDetailsAsync()
        {
			// Reads the UserInfo table and caches its first row in CurrentUser, which the absence
			// request filters depend on. An empty table sets CurrentUser to null.
			var userInfo = await _sqliteRepository.GetItemsAsync<UserInfo>().ConfigureAwait(false);
            if (userInfo != null)
            {
                // When the query returns null, CurrentUser keeps its previous value.
                CurrentUser = userInfo.FirstOrDefault();
            }
            return CurrentUser;
        }

        /// <summary>
        /// Writes to the UserInfo table that GetCurrentlySignedInUserDetailsAsync and GetLocalUser
        /// read. CurrentUser is not changed until one of them runs again.
        /// </summary>
        public async Task UpdateUserDetails(UserInfo userInfo)
        {
            await _sqliteRepository.UpdateItemAsync(userInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// This and GetCurrentEmployee need the server, so they throw at the call.
        /// </summary>
        public Task<bool> CheckUserIsActive()
        {
            throw new NotSupportedException();
        }

        public Task<EmployeeDetails> GetCurrentEmployee()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deleting, dropping and recreating leaves an empty table that uses the current schema of
        /// T.
        /// </summary>
        private async Task ResetTable<T>() where T : class, new()
        {
            // Each step is awaited before the next, so the table is empty before it is dropped and
            // is recreated before the method returns.
            await _sqliteRepository.DeleteAllItems<T>().ConfigureAwait(false);
            await _sqliteRepository.DropTable<T>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<T>().ConfigureAwait(false);
        }
        #endregion

        #region Business Lounge

        public Task<FreeVisits> GetBusinessLoungeVisits(string contactId)
        {
            // This returns a completed task with null instead of throwing, so callers get "no
            // visits".
            return Task.FromResult<FreeVisits>(null);
        }

        /// <summary>
        /// Unlike GetBusinessLoungeVisits, this one throws, not returning null.
        /// </summary>
        public Task<BusinessLoungeFreeVisitInfo> GetBusinessLoungeFreeVisitInfo(string contactId)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Amend Agreement

        /// <summary>
        /// The business rule lookups for agreements, tasks, contacts and companies all throw
        /// NotSupportedException at the call.
        /// </summary>
        public Task<BreTemplateDto> GetAmendAgreementBusinessRules(Agreement agreement, AmendAgreementAction amendAgreementAction)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Log Task

        public Task<BreTemplateDto> GetLogTaskBusinessRules(LogTaskAction logTaskAction, string locationNumber, string accountId)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Account

        /// <summary>
        /// The account and contact calls in this region all need the server and throw
        /// NotSupportedException.
        /// </summary>
        public Task<BreTemplateDto> GetContactBusinessRules(Contact contact, string locationNumber)
        {
            throw new NotSupportedException();
        }

        public Task<BreTemplateDto> GetCompanyBusinessRules(string locationNumber, string accountId)
        {
            throw new NotSupportedException();
        }
        public Task<AccountDto> GetAccountExtended(string id)
        {
            throw new NotSupportedException();
        }

        public Task<AccountDto> UpdateAccount(AccountDto account)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Because this method is async, the exception is stored in the returned task and appears
        /// when the task is awaited, not at the call.
        /// </summary>
        public async Task<AccountDto> UpdateAccountAsync(AccountDto account, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<Account> CreateAccount(Account account)
        {
            throw new NotSupportedException();
        }

        public Task<Contact> CreateContact(Contact contact)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Account>> GetCustomerAccounts(string name, string countryCode, string accountType)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Account>> GetCustomerAccounts(string locationNumber, string name)
        {
            throw new NotSupportedException();
        }

        public Task<string> AddContactToExistingAccount(string accountId, Contact contact, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<bool> UpdateContactToExistingAccount(Contact contact, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<Contact> GetContact(string id)
        {
            throw new NotSupportedException();
        }

        public Task<Contact> GetContactExtended(string id)
        {
            throw new NotSupportedException();
        }

        public Task<Contact> GetContactByTitanId(string id)
        {
            throw new NotSupportedException();
        }

        public Task<Account> GetAccount(string id)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<CustomerSearchResult>> SearchCustomers(string searchText, CustomerSearchParams customerSearchParams)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<CustomerSearchResult>> SearchAccounts(string searchText, CustomerSearchParams customerSearchParams)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<MembershipDto>> GetContactMemberships(string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<string> CreateAccountWithContact(AccountWithContact accountWithContact, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Account>> GetAccountsForContact(string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Contact>> GetContactsByAcccountId(string accountId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<MembershipDto>> GetMembershipsByContactId(string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<AccountDto> GetAccountByTitanCompanyId(string companyId)
        {
            throw new NotSupportedException();
        }

        public Task<Dictionary<long, string>> GetAccountsNamesByTitanId(List<long> titanIds)
        {
            throw new NotSupportedException();
        }
        #endregion Account

        #region Navigation

        /// <summary>
        /// This throws NotImplementedException, a different type from the rest, so a handler that
        /// catches only NotSupportedException will not catch it.
        /// </summary>
        public Task<bool> AuthorizeNavigationItems()
        {
            throw new NotImplementedException();
        }

        public async Task<IEnumerable<Module>> GetAuthorizedModules(string userId)
        {
            var authorizedModules = await _sqliteRepository.GetItemsAsync<Module>().ConfigureAwait(false);
            // Only the modules of the given user are returned. A null table gives null.
            return authorizedModules?.Where(x => x.UserId == userId);
        }

        public async Task UpdateAuthorizedModules(IEnumerable<Module> authorizedModules)
        {
            // The stored modules are replaced as a whole, for all users.
            await _sqliteRepository.DeleteAllItems<Module>().ConfigureAwait(false);
            // The insert runs after the delete, so afterwards the table holds exactly the given
            // modules.
            await _sqliteRepository.InsertItemsAsync(authorizedModules).ConfigureAwait(false);
        }

        #endregion Navigation

        /// <summary>
        /// Returns the RelatedCountry table as stored, with no filtering.
        /// </summary>
        public Task<IEnumerable<RelatedCountry>> GetAllRelatedCountries()
        {
            return _sqliteRepository.GetItemsAsync<RelatedCountry>();
        }

        /// <summary>
        /// These two calls are awaited without ConfigureAwait(false), so the code after each one
        /// resumes on the caller's captured context, unlike most methods here.
        /// </summary>
        public async Task UpdateAllRelatedCountries(IEnumerable<RelatedCountry> relatedCountries)
        {
            await _sqliteRepository.DeleteAllItems<RelatedCountry>();

            await _sqliteRepository.InsertItemsAsync(relatedCountries);
        }

        /// <summary>
        /// The whole TelemetryConfigurationItemDto table is returned whatever userId and
        /// locationNumber are.
        /// </summary>
        public Task<IEnumerable<TelemetryConfigurationItemDto>> GetAnalyticCustomEvents(string userId, string locationNumber)
        {
            return _sqliteRepository.GetItemsAsync<TelemetryConfigurationItemDto>();
        }

        public DateTime StaticCacheDate
        {
            // DateTime.MinValue means the static cache has never been filled.
            get => _settingsService.GetValue("StaticCacheDate", DateTime.MinValue, "StaticCache");
            // Besides callers, only the migration branch in CreateOrUpdateInitialTables writes
            // this value. ResetAllTables leaves it as it is.
            set => _settingsService.AddOrUpdateValue("StaticCacheDate", value, "StaticCache");
        }

        /// <summary>
        /// Same replace-all pattern as the other Update methods: every stored row is deleted, then
        /// the given ones are inserted.
        /// </summary>
        public async Task UpdateAnalyticCustomEvents(IEnumerable<TelemetryConfigurationItemDto> configurationItems)
        {
            await _sqliteRepository.DeleteAllItems<TelemetryConfigurationItemDto>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(configurationItems).ConfigureAwait(false);
        }

        /// <summary>
        /// Version checks need the server and throw at the call.
        /// </summary>
        public Task<TeamHubVersionDto> GetVersionInformation(string devicePlatform, string currentVersion)
        {
            throw new NotSupportedException();
        }

        #region Debrief

        /// <summary>
        /// Always the fixed LocalApiStore text from the ApiService constant.
        /// </summary>
        public string ApiType => ApiService;

        /// <summary>
        /// Not assigned anywhere in this class. GetEmployeeStatus calls it, so it must be set
        /// before that method runs.
        /// </summary>
        public IReferenceTranslator ReferenceTranslator { get; set; }

        /// <summary>
        /// Separate from CurrentUser. LogOut clears both, and GetEmployeeTimeOffSummary reads
        /// User.EmployeeId when no summary is stored.
        /// </summary>
        public UserInfo User { get; set; }

        /// <summary>
        /// Both accessors throw, so reading network state through this service fails.
        /// </summary>
        public bool NetworkAvailable
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public Task<ICalendar> CreateCalendar()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Being async, this and the other async stubs below report their exception through the
        /// returned task.
        /// </summary>
        public async Task<bool> CheckIfActiveConnectionExists()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not async, so it throws at the call. Table setup in this class runs from the constructor
        /// through CreateOrUpdateInitialTables.
        /// </summary>
        public Task InitializeAsync()
        {
            throw new NotSupportedException();
        }

        public async Task<AccountNoteDto> GetAccountNote(string id)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<ServiceCategory>> GetCatalogueCategories(string locationNumber)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<ServiceItem>> GetCatalogueServices(string locationNumber, bool? isOneOff = null, string productTypeId = null)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<ServiceItem>> GetServices(params int[] serviceIds)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<TerminationReason>> GetTerminationReasons(int productTypeId, bool isFullCancellation, bool isCustomer)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<BookingDto>> GetCustomerBookings(string locationNumber, ProductTypeStaticReference productType, string accountId)
        {
            throw new NotSupportedException();
        }

        public async Task<BookingCheckoutAdditionalFeesDto> GetCheckoutAdditionalFees(string bookingId, int endHour, int endMinute, IEnumerable<string> telephoneExtensions, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Same read as GetCurrentlySignedInUserDetailsAsync, but CurrentUser is left unchanged.
        /// </summary>
        public async Task<UserInfo> GetLocalUser()
        {
            var userInfo = await _sqliteRepository.GetItemsAsync<UserInfo>().ConfigureAwait(false);
            return userInfo?.FirstOrDefault();
        }

        /// <summary>
        /// Writes to the same UserInfo table as UpdateUserDetails.
        /// </summary>
        public async Task UpdateLocalUser(UserInfo user)
        {
            await _sqliteRepository.UpdateItemAsync(user).ConfigureAwait(false);
        }

        /// <summary>
        /// Public as well as called from the constructor. Calling it again runs ExecuteMigrations
        /// again and repeats every CreateTable call.
        /// </summary>
        public async Task CreateOrUpdateInitialTables()
        {
            // These two tables are created before ExecuteMigrations is called, so they already
            // exist when migrations run.
            await _sqliteRepository.CreateTable<ApplicationVersion>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<MigrationHistory>().ConfigureAwait(false);

            // When migrations ran, the cache date goes back to its never-cached default of
            // DateTime.MinValue, the same default the getter returns.
            if (await _dbMigrationsService.ExecuteMigrations().ConfigureAwait(false))
                StaticCacheDate = DateTime.MinValue;

            // The tables from here on are created only after ExecuteMigrations returns, so on a
            // database where they do not exist yet, the migrations run before these tables are
            // there.
            await _sqliteRepository.CreateTable<CountryOptions>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Country>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Currency>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<UserInfo>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<UserGroup>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Module>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Address>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<PublicKeyValuePair>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmployeeDayStatus>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmployeeDetails>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<UserAccount>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Account>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<AccountContact>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmployeeTimeOffSummary>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<AbsenceReason>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<AbsenceRequest>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<AbsenceRequestDay>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmployeeStatus>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmployeePosition>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Holiday>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<Location>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<LocationOptions>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<LocationOps>().ConfigureAwait(false);
            // Address is created a second time here. Creating an existing table again is repeated
            // on every start.
            await _sqliteRepository.CreateTable<Address>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<LocationOpeningHours>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<PersonalNotification>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ServiceRequest>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ExternalReference>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<LanguageDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<DocumentType>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EFile>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<EmlMessage>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<MailboxAddress>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<DocumentAttachment>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ProductTypeStaticReference>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ProductTypeOption>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<RelatedCountry>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<TelemetryConfigurationItemDto>().ConfigureAwait(false);
			await _sqliteRepository.CreateTable<OpsRoleDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<BrandStaticReferenceDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<BrandOptionDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<CorporateVentureStaticReferenceDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<CorporateVentureMembershipDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<CountyStateProvinceDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<CustomerTypeDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<CustomerTypeMembershipDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ElectronicInvoicingDetailsDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ElectronicInvoicingExtendedDataFieldsDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<ElectronicInvoicingTypeDto>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<JobRole>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<MembershipType>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<JobRoleDto>().ConfigureAwait(false);
            // Holds the pending sync records read by GetLocalNotSyncedData, SetLocalNotSyncedData
            // and UpdateUserAbsenceRequests.
            await _sqliteRepository.CreateTable<OfflineSynchronization>().ConfigureAwait(false);
            await _sqliteRepository.CreateTable<LegalEntityDto>().ConfigureAwait(false);
		}

        /// <summary>
        /// Not every table from CreateOrUpdateInitialTables is listed here. Tables left out, such
        /// as Module, RelatedCountry, LanguageDto and DocumentType, keep their rows after a reset.
        /// </summary>
        public async Task ResetAllTables()
        {
            // Each reset is awaited before the next starts. If one throws, the tables above it are
            // already empty and the ones below keep their rows.
            await ResetTable<UserAccount>().ConfigureAwait(false);
            await ResetTable<UserInfo>().ConfigureAwait(false);
            await ResetTable<Country>().ConfigureAwait(false);
            await ResetTable<EmployeeDayStatus>().ConfigureAwait(false);
            await ResetTable<EmployeeDetails>().ConfigureAwait(false);
            await ResetTable<EmployeeTimeOffSummary>().ConfigureAwait(false);
            await ResetTable<AbsenceReason>().ConfigureAwait(false);
            await ResetTable<AbsenceRequest>().ConfigureAwait(false);
            await ResetTable<AbsenceRequestDay>().ConfigureAwait(false);
            await ResetTable<EmployeeStatus>().ConfigureAwait(false);
            await ResetTable<EmployeePosition>().ConfigureAwait(false);
            await ResetTable<Holiday>().ConfigureAwait(false);
            await ResetTable<Location>().ConfigureAwait(false);
            await ResetTable<Currency>().ConfigureAwait(false);
            await ResetTable<LocationOpeningHours>().ConfigureAwait(false);
            await ResetTable<PersonalNotification>().ConfigureAwait(false);
            // Pending sync records are cleared too, so records still waiting to be sent are gone
            // after LogOut.
            await ResetTable<OfflineSynchronization>().ConfigureAwait(false);
            await ResetTable<TelemetryConfigurationItemDto>().ConfigureAwait(false);
            await ResetTable<OpsRoleDto>().ConfigureAwait(false);
            await ResetTable<BrandStaticReferenceDto>().ConfigureAwait(false);
            await ResetTable<BrandOptionDto>().ConfigureAwait(false);
            await ResetTable<CorporateVentureStaticReferenceDto>().ConfigureAwait(false);
            await ResetTable<CorporateVentureMembershipDto>().ConfigureAwait(false);
            await ResetTable<CountyStateProvinceDto>().ConfigureAwait(false);
            await ResetTable<CustomerTypeDto>().ConfigureAwait(false);
            await ResetTable<CustomerTypeMembershipDto>().ConfigureAwait(false);
            await ResetTable<ElectronicInvoicingDetailsDto>().ConfigureAwait(false);
            await ResetTable<ElectronicInvoicingExtendedDataFieldsDto>().ConfigureAwait(false);
            await ResetTable<ElectronicInvoicingTypeDto>().ConfigureAwait(false);
            await ResetTable<JobRole>().ConfigureAwait(false);
            await ResetTable<CountryOptions>().ConfigureAwait(false);
            await ResetTable<MembershipType>().ConfigureAwait(false);
            await ResetTable<JobRoleDto>().ConfigureAwait(false);
            // LegalEntityDto is reset here but is not in the start-up table list.
            await ResetTable<LegalEntityDto>().ConfigureAwait(false);
        }

        #endregion Debrief

        #region Status

        /// <summary>
        /// Day-status history for a date range needs the server. GetEmployeeStatus reads only the
        /// local table.
        /// </summary>
        public Task<IEnumerable<EmployeeDayStatus>> GetDayStatusEntries(DateTime? date = null)
        {
            throw new NotSupportedException();
        }

        public async Task<EmployeeDayStatus> GetEmployeeStatus(DateTime? date)
        {
            // Reads the whole EmployeeDayStatus table and takes the first row for the day, in the
            // order the repository returns them.
            var dayStatus = await _sqliteRepository.GetItemsAsync<EmployeeDayStatus>().ConfigureAwait(false);
            // Only DayOfYear is compared, so the same day in another year matches too. A null date
            // matches nothing. TranslateReferences still runs with the result, which can be null.
            var employeeStatus =
                dayStatus?.FirstOrDefault(x => x.StatusDate.DayOfYear == date?.DayOfYear);

            await ReferenceTranslator.TranslateReferences(employeeStatus).ConfigureAwait(false);

            return employeeStatus;
        }

        public async Task<EmployeeDayStatus> RegisterEmployeeStatus(EmployeeDayStatus status)
        {
            // Because SQLite net doesn't have async insert we will generate an unique id, so we could update the row. So in case something goes wrong
            // we will have the local request row created, then a pending request for that row that will be cancelled if something goes wrong.
            if (string.IsNullOrEmpty(status.Id))
                status.Id = "PENDING" + Guid.NewGuid().ToString();

            // Any status stored for the same calendar date is removed first, which keeps one
            // status per day.
            await RemoveExistingDayStatus(status.StatusDate).ConfigureAwait(false);

            // RemoveExistingDayStatus compares the date part only. For example, stored 2024-05-01
            // 08:00 and new 2024-05-01 17:00 share a day, so the stored row is deleted before this
            // write.
            await _sqliteRepository.UpdateItemAsync(status).ConfigureAwait(false);

            return status;
        }

        /// <summary>
        /// Works like RegisterEmployeeStatus but keeps the Id it is given. A null status returns
        /// null and writes nothing.
        /// </summary>
        public async Task<EmployeeDayStatus> UpdateEmployeeStatus(EmployeeDayStatus status)
        {
            if (status == null)
            {
                return null;
            }

            await RemoveExistingDayStatus(status.StatusDate).ConfigureAwait(false);

            await _sqliteRepository.UpdateItemAsync(status).ConfigureAwait(false);

            return status;
        }

        public Task<IEnumerable<EmployeeDayStatus>> GetTeamDayStatusEntries(string managerId, DateTime? date = null)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<EmployeeStatus>> GetUserTeamStatus(DateTime? date)
        {
            // A null date means today. Rows are compared by date part only.
            date = date ?? DateTime.Today;
            var filterDate = DateTimeHelper.AsUtc(date.Value.Date);

            var teamStatus = await _sqliteRepository.GetItemsAsync<EmployeeStatus>().ConfigureAwait(false);
            // The Where is deferred, so the date filter runs when the caller enumerates the
            // result.
            return teamStatus.Where(employee => employee.DateTime.Date == filterDate.Date);
        }

        /// <summary>
        /// Replaces the whole team status table, so rows for every date are removed, not only those
        /// for the dates in the new list.
        /// </summary>
        public async Task UpdateUserTeamStatus(IEnumerable<EmployeeStatus> teamStatus)
        {
            await _sqliteRepository.DeleteAllItems<EmployeeStatus>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(teamStatus).ConfigureAwait(false);
        }

        private async Task RemoveExistingDayStatus(DateTime date)
        {
            var employeeStatuses = await _sqliteRepository.GetItemsAsync<EmployeeDayStatus>().ConfigureAwait(false);
            // Only the first row for the day is found and deleted. If the table already held two
            // rows for one day, one of them remains.
            var existingDayStatus =
                employeeStatuses.FirstOrDefault(item => item.StatusDate.Date == date.Date);
            if (existingDayStatus != null)
            {
                await _sqliteRepository.DeleteItemAsync(existingDayStatus).ConfigureAwait(false);
            }
        }

        #endregion Status

        #region Company eFiles

        /// <summary>
        /// AccountId is compared through ToString and CategoryId as text against
        /// categoryId.ToString(). For example, categoryId 7 matches a stored CategoryId of "7" but
        /// not "07".
        /// </summary>
        public async Task<IEnumerable<EFile>> GetCompanyEfiles(string accountId, int categoryId, Continuation token)
        {
            var efiles = await _sqliteRepository.GetItemsAsync<EFile>().ConfigureAwait(false);
            // The ids are compared as strings. The continuation token is not used.
            return efiles?.Where(x =>
                x.AccountId.ToString() == accountId && x.CategoryId == categoryId.ToString());
        }

        public Task<EFile> GetEfile(string id)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> DeleteEfile(string id, string timestamp)
        {
            // The row is fetched by its key first, and the fetched object is passed to
            // DeleteItemAsync. The row count from that call becomes the result.
            var item = await _sqliteRepository.GetItemAsync<EFile, string>(id).ConfigureAwait(false);
            var success = await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);

            // True when at least one row was deleted.
            return success > 0;
        }

        public Task UpdateCompanyEfiles(IEnumerable<EFile> companyEfiles)
        {
            // Nothing is deleted first, unlike the replace-all updates, so stored eFiles missing
            // from the list remain.
            return _sqliteRepository.InsertOrUpdateItemsAsync(companyEfiles);
        }

        public Task<bool> SaveEfile(EFileDocument eFileDocument)
        {
            throw new NotSupportedException();
        }

        public Task<EfileDownloadToken> GetEfileDownloadLink(string id)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region MyEntitlements

        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(DateTime date, int previousYearsCount, int nextYearsCount)
        {
            var allEntitlements = await _sqliteRepository.GetItemsAsync<EmployeeTimeOffSummary>().ConfigureAwait(false);
            // Only three exact years match, not a range. For example, date 2024 with previous 2
            // and next 1 returns 2022, 2024 and 2025, but not 2023.
            var entitlements = allEntitlements.Where(x => x.Year == date.Year || x.Year == date.Year - previousYearsCount || x.Year == date.Year + nextYearsCount);

            // The result is ordered newest CreateDate first.
            return entitlements?.OrderByDescending(x => x.CreateDate);
        }

        public Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(string employeeId)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(int year)
        {
            var allEntitlements = await _sqliteRepository.GetItemsAsync<EmployeeTimeOffSummary>().ConfigureAwait(false);
            // Returns the given year and the year after it.
            return allEntitlements.Where(item => item.Year == year || item.Year == year + 1).ToList();
        }

        public async Task<EmployeeTimeOffSummary> GetEmployeeTimeOffSummary(int year)
        {
            var timeoffSummaries = await _sqliteRepository.GetItemsAsync<EmployeeTimeOffSummary>().ConfigureAwait(false);
            // If several summaries share the year, the first one returned by the repository is
            // used.
            var timeOffSummary = timeoffSummaries.FirstOrDefault(item => item.Year == year);
            if (timeOffSummary == null)
            {
                // If no summary is stored, an all-zero summary is returned for User's EmployeeId.
                // Nothing is saved.
                return new EmployeeTimeOffSummary
                {
                    BookedDays = 0,
                    EmployeeId = User.EmployeeId,
                    HolidaySchedule = string.Empty,
                    RemainingDays = 0,
                    TotalDays = 0,
                    Year = year
                };
            }
            return timeOffSummary;
        }

        public async Task<IEnumerable<EmployeeTimeOffSummary>> UpdateEntitlements(IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            // Null input keeps the current entitlements. Any other input replaces them all.
            if (entitlements == null)
            {
                return null;
            }

            await _sqliteRepository.DeleteAllItems<EmployeeTimeOffSummary>().ConfigureAwait(false);
            // A non-null but empty list still clears every entitlement and writes nothing.
            await _sqliteRepository.UpdateItemsAsync(entitlements).ConfigureAwait(false);
            return entitlements;
        }

        /// <summary>
        /// Writes one summary and leaves the others alone. A null summary returns null.
        /// </summary>
        public async Task<EmployeeTimeOffSummary> UpdateEmployeeTimeOffSummary(EmployeeTimeOffSummary summary)
        {
            if (summary == null)
            {
                return null;
            }

            await _sqliteRepository.UpdateItemAsync(summary).ConfigureAwait(false);

            return summary;
        }

        #endregion

        #region Payment and billing

        /// <summary>
        /// The payment, order, price and user group calls in this region all throw
        /// NotSupportedException at the call.
        /// </summary>
        public Task<bool> SendPaymentManagementEmail(string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<string> CreateOrder(OrderDto orderRequest)
        {
            throw new NotSupportedException();
        }

        public Task<OrderDto> GetOrderById(string orderId)
        {
            throw new NotSupportedException();
        }

        public Task<string> UpdateOrder(OrderDto orderRequest)
        {
            throw new NotSupportedException();
        }

        public Task<byte[]> GetAgreementPreview(string orderId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<OrderActivityDto>> GetOrderActivities(string[] bookingIds)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<UserGroup>> GetUserGroups(string userId)
        {
            throw new NotSupportedException();
        }

        public Task<bool> UpdateBookingAutoRenewalPrice(string bookingId, decimal amount)
        {
            throw new NotSupportedException();
        }

        public Task<bool> SendRenewalPriceEmailRequest(RenewalPriceEmailRequestDto renewalPriceEmailRequest)
        {
            throw new NotSupportedException();
        }

        public Task<AgreementPriceResponseDto> CalculateAgreementPrice(AgreementPriceRequestDto agreementPriceRequest)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Public Holidays

        /// <summary>
        /// Returns the holidays of every schedule. GetPublicHolidays narrows them to one schedule
        /// code.
        /// </summary>
        public async Task<IEnumerable<Holiday>> GetUserPublicHolidays()
        {
            return await _sqliteRepository.GetItemsAsync<Holiday>().ConfigureAwait(false);
        }

        public async Task UpdateUserPublicHolidays(IEnumerable<Holiday> holidays)
        {
            if (holidays == null || !holidays.Any())
            {
                return;
            }

            // The schedule of the first holiday decides which stored holidays are replaced.
            // Holidays of other schedules stay.
            var itemsToDelete = await GetPublicHolidays(holidays.First().Schedule).ConfigureAwait(false);
            // Example: incoming holidays for schedules A and B. Only the stored A holidays are
            // deleted, then all incoming holidays, both A and B, are inserted.
            foreach (var item in itemsToDelete)
            {
                await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);
            }

            await _sqliteRepository.InsertItemsAsync(holidays).ConfigureAwait(false);
        }

        #endregion

        #region Service Requests
        /// <summary>
        /// Returns every stored ServiceRequest, with no filter on the rows.
        /// </summary>
        public Task<IEnumerable<ServiceRequest>> SearchServiceRequestsCatalogue(string serviceRequestTypeName, string serviceRequestSource)
        {
            return _sqliteRepository.GetItemsAsync<ServiceRequest>();
        }

        /// <summary>
        /// Delegates to the two-argument overload with a null source.
        /// </summary>
        public Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id)
        {
            return GetServiceRequestsCatalogueItem(id, null);
        }

        public async Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id, string source)
        {
            // External references are found by ServiceRequestId. UpdateServiceRequestsCatalogues
            // sets that to the catalogue's ServiceRequestTypeId, which is why the same id matches
            // in both tables.
            var externalReferences =
                (await _sqliteRepository.GetItemsAsync<ExternalReference>().ConfigureAwait(false))
                    ?.Where(er => er.ServiceRequestId == id)?.ToList();

            // The catalogue item is matched by ServiceRequestTypeId against the given id. The
            // source argument is not used.
            var serviceRequests =
                (await _sqliteRepository.GetItemsAsync<ServiceRequest>().ConfigureAwait(false))
                ?.FirstOrDefault(sr => sr.ServiceRequestTypeId == id);

            if (serviceRequests != null)
            {
                // The references are attached in memory only. Nothing is written back.
                serviceRequests.ExternalReferences = externalReferences;
            }

            return serviceRequests;
        }

        /// <summary>
        /// Throws NotImplementedException, so handlers for NotSupportedException alone do not catch
        /// it.
        /// </summary>
        public Task<IEnumerable<Ticket>> SearchServiceRequests(OperationsSearchServiceRequest request)
        {
            throw new NotImplementedException();
        }

        public async Task UpdateServiceRequestsCatalogues(IEnumerable<ServiceRequest> catalogues)
        {
            // Catalogues without a type id are dropped, because that id links their external
            // references.
            var filteredCatalogues = catalogues?.Where(c => !string.IsNullOrEmpty(c.ServiceRequestTypeId));
            // filteredCatalogues is a deferred query, enumerated again by Any, by the update and
            // by the loop.
            if (filteredCatalogues != null && filteredCatalogues.Any())
            {
                await _sqliteRepository.UpdateItemsAsync(filteredCatalogues).ConfigureAwait(false);
                // All external references are cleared, then rewritten per catalogue and tied to
                // its type id.
                await _sqliteRepository.DeleteAllItems<ExternalReference>().ConfigureAwait(false);
                foreach (var catalogue in filteredCatalogues)
                {
                    // Each kept catalogue must have a non-null ExternalReferences list, because
                    // the loop reads it directly.
                    foreach (var externalReference in catalogue.ExternalReferences)
                    {
                        externalReference.ServiceRequest = catalogue;
                        externalReference.ServiceRequestId = catalogue.ServiceRequestTypeId;
                    }
                    await _sqliteRepository.UpdateItemsAsync(catalogue.ExternalReferences).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Creating service requests here throws NotImplementedException, like
        /// CreateCrmServiceRequest below.
        /// </summary>
        public Task<string> CreateServiceRequest(ServiceRequest serviceRequest)
        {
            throw new NotImplementedException();
        }

        public Task<bool> CreateCrmServiceRequest(List<object> requestData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Expense inquiries and attachment downloads throw NotSupportedException at the call.
        /// </summary>
        public Task<object> PostEmployeeExpenseInquiry(EmployeeExpenseInquiry employeeExpenseInquiry, List<FileModel> files)
        {
            throw new NotSupportedException();
        }

        public Task<byte[]> GetServiceRequestAttachment(string relativePathToAttachment)
        {
            throw new NotSupportedException();
        }

        #endregion Service Requests

        #region Bookings

        /// <summary>
        /// The booking search, check-in, check-out and comment calls in this region all throw
        /// NotSupportedException at the call.
        /// </summary>
        public Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate, BookingStatus[] saleStastuses)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate)
        {
            throw new NotSupportedException("This method is not supported !");
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate,
            DateTime toDate, int productTypeId)
        {
            throw new NotSupportedException("This method is not supported !");
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string accountId, string locationNumber)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId, string accountId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> GetExtendedShortStayBookings(string locationNumber, ProductTypeStaticReference productType)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BusinessLoungeVisitDto>> GetLoungeVisits(string locationNumber)
        {
            throw new NotSupportedException();
        }

        public Task<bool> BookingCheckIn(string bookingId, BookingCheckinDto booking, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<string> BookingCheckOut(BookingCheckoutCommand checkoutCommand, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<string> BusinessLoungeBookingCheckIn(BookingCheckinDto booking, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<bool> BusinessLoungeCheckOut(BusinessLoungeVisit businessLoungeVisit, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate,
            DateTime toDate)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate,
            DateTime toDate, int[] productTypeId)
        {
            throw new NotSupportedException();
        }

        public Task<BookingDto> GetBooking(string id)
        {
            throw new NotSupportedException();
        }

        public Task<Invitees> GetBookingInvitation(string bookingReference)
        {
            throw new NotSupportedException();
        }

        public Task<string> SaveComments(string bookingId, Notes notes, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Service Sales and Invoices

        /// <summary>
        /// The sales, invoice, pricing and termination calls in this region throw
        /// NotSupportedException or NotImplementedException.
        /// </summary>
        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring, string bookingId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId,
            bool isBillingComplete, bool? isRecurring, string bookingId, DateTime? startDate, string serviceId)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Invoice>> SearchInvoices(string locationNumber, string accountId, Continuation token,
            string searchText = null)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<LineItem>> GetLineItems(string invoiceId)
        {
            throw new NotSupportedException();
        }

        public Task SubmitCreditRequests(string invoiceId, IEnumerable<CreditRequest> creditRequests)
        {
            throw new NotSupportedException();
        }

        public Task<SaleItemPriceResponse> CalculateItemPrice(SaleItemPrice saleItem)
        {
            throw new NotSupportedException();
        }

        public Task<BusinessRulesMetadataDto> GetBusinessRule(string locationNumber, string accountId, string serviceId,
            string serviceSaleId, string inventorySaleId = null, string productTypeId = null,
            string inventoryId = null, string ruleType = null, int[] invoiceLineItemIds = null)
        {
            throw new NotSupportedException();
        }

        public Task<BusinessRulesMetadataDto> GetServiceDiscountBusinessRule(string locationNumber, string accountId,
            string serviceId, DateTime startDate, DateTime endDate, bool isVolumeSales)
        {
            throw new NotSupportedException();
        }

        public Task<BookingTermination> PrepareBookingTermination(BookingTerminationDto bookingTermination,
            CancellationToken token)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This and ConfirmBookingTermination throw NotImplementedException, not
        /// NotSupportedException.
        /// </summary>
        public Task<BookingTermination> AddAttachmentToTermination(string id,
            BookingTerminationAttachment attachment, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<bool> ConfirmBookingTermination(BookingTermination termination, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<SaleItemDto> GetSale(string id)
        {
            throw new NotSupportedException();
        }

        public Task<string> AddSale(bool recurring, SaleItemDto saleItem, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<string> UpdateSale(string saleItemId, SaleItemDto saleItem, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Being async, this reports its exception through the returned task.
        /// </summary>
        public async Task<bool> AddVolumeSales(IEnumerable<SaleItemDto> saleItems,
            CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<bool> DeleteSale(int id, CancellationToken token)
        {
            throw new NotSupportedException();
        }
        public Task<BusinessLoungePrice> GetBusinessLoungePrice(string locationNumber)
        {
            throw new NotSupportedException();
        }
        public Task<decimal> GetBookingPrice(string bookingReference)
        {
            throw new NotSupportedException();
        }

        public Task<JobStatus> AddParkingInventory(BookingDto parkingSale, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<PriceListDto>> GetPriceList(string countryIsoCode, string productTypeId, string inventoryId)
        {
            throw new NotSupportedException();
        }

        public Task<PriceBreakdownDto> GetParkingPriceBreakdown(string priceId, DateTime startDate, DateTime endDate, decimal unitPrice)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Location

        /// <summary>
        /// Returns every stored location, unfiltered.
        /// </summary>
        public async Task<IEnumerable<Location>> GetCentreLocations()
        {
            return await _sqliteRepository.GetItemsAsync<Location>().ConfigureAwait(false);
        }

        public async Task<IEnumerable<Location>> GetCentreLocations(string name)
        {
            var locations = await GetCentreLocations().ConfigureAwait(false) ?? Enumerable.Empty<Location>();
            if (name == null)
                return locations;
            // The match is a case-insensitive substring test. A null name returns every location,
            // and locations without a name are skipped.
            return locations.Where(location => location.Name != null && location.Name.ToLowerInvariant().Contains(name.ToLowerInvariant()));
        }

        /// <summary>
        /// Reads one location by its key. EnsureCenterLocationAddressId and
        /// EnsureCenterLocationOptionsId use it to fetch the stored copy of a centre.
        /// </summary>
        public async Task<Location> GetCentreLocation(string centreId)
        {
            return await _sqliteRepository.GetItemAsync<Location, string>(centreId).ConfigureAwait(false);
        }

        public Task<Contact> GetContactInfoForLocationById(int locationNumber, string contactId)
        {
            throw new NotSupportedException();
        }

        public Task<Location> GetCentreLocationExtended(string centreId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotImplementedException at the call.
        /// </summary>
        public Task<IEnumerable<int>> GetAssociatedCorpVentureIds(int corpVentureId)
        {
            throw new NotImplementedException();
        }

        public async Task<IEnumerable<Location>> GetAssociatedOpsCentresByVentureId(int corpVentureId, string countryIsoCode)
        {
            var allCentres = await _sqliteRepository.GetItemsAsync<Location>().ConfigureAwait(false);
            // The conditions run in order, so Address is read only for ops centres of the given
            // venture. Those locations must have a non-null Address.
            return allCentres.Where(x => x.IsOpsCentre &&
                                                 x.CorpVentureId == corpVentureId &&
                                                 x.Address.CountryIsoCode == countryIsoCode)
                .ToList();
        }

        public async Task<IEnumerable<Location>> GetAssociatedOpsCentres(Location centre)
        {
            // The stored copy is read by id, and its OpsCentres are returned.
            var selectedCentre = await _sqliteRepository.GetItemAsync<Location, string>(centre.Id).ConfigureAwait(false);

            // The centre passed in is used only for its Id, and the OpsCentres of the stored copy
            // are what is returned.
            return selectedCentre.OpsCentres;
        }

        public Task<IEnumerable<Location>> SearchCentres(string searchTerm, string orderBy, IEnumerable<string> countryIsoCodes,
            Position userPosition, Continuation continuation)
        {
            // Throws NotImplementedException, while SearchCentersAdvanced throws
            // NotSupportedException.
            throw new System.NotImplementedException();
        }

        public Task<IEnumerable<Location>> SearchCentersAdvanced(IEnumerable<int> locationNumbers, string searchTerm, string orderBy,
            Position userPosition, Continuation continuation, bool bypassLocations)
        {
            throw new NotSupportedException();
        }

        public async Task UpdateAllCentreLocation(IEnumerable<Location> userCentres)
        {
            // Null or empty input returns without writing anything.
            if (userCentres == null || !userCentres.Any())
            {
                return;
            }
            // A centre whose address id is 0 costs one extra lookup of its stored copy before the
            // batch write.
            foreach (var userCenter in userCentres)
            {
                // The stored address id is carried over, so the update writes to the existing
                // address row.
                await EnsureCenterLocationAddressId(userCenter).ConfigureAwait(false);
                // EmailAddress is the flat column copied from the Email object before saving.
                userCenter.EmailAddress = userCenter.Email?.Email;
            }
            await _sqliteRepository.UpdateItemsAsync(userCentres).ConfigureAwait(false);
        }

        public async Task UpdateCentreLocation(Location centre)
        {
            // EnsureCenterLocationAddressId accepts a null centre, so it runs before the null
            // check. A null centre writes nothing.
            await EnsureCenterLocationAddressId(centre).ConfigureAwait(false);

            if (centre != null)
            {
                centre.EmailAddress = centre.Email?.Email;
                await _sqliteRepository.UpdateItemAsync(centre).ConfigureAwait(false);
            }

        }

        public async Task SaveCentreWithOpsCentres(Location centre)
        {
            // Unlike UpdateCentreLocation, this carries over both the address and options ids and
            // writes with InsertOrUpdateAsync. centre must not be null, because Email is read
            // without a check.
            await EnsureCenterLocationAddressId(centre).ConfigureAwait(false);
            await EnsureCenterLocationOptionsId(centre).ConfigureAwait(false);

            centre.EmailAddress = centre.Email?.Email;
            await _sqliteRepository.InsertOrUpdateAsync(centre).ConfigureAwait(false);
        }

        public async Task<IEnumerable<LocationOpeningHours>> GetCentreLocationOpeningHours(string centreId)
        {
            var openingHours = await _sqliteRepository.GetItemsAsync<LocationOpeningHours>().ConfigureAwait(false);
            // Opening hours are filtered by LocationId. A null table gives null.
            return openingHours?.Where(hours => hours.LocationId == centreId);
        }

        public async Task UpdateCentreLocationOpeningHours(IEnumerable<LocationOpeningHours> openingHours)
        {
            // Null or empty input returns. Stored rows are never deleted here, so rows missing
            // from the new list stay.
            if (openingHours == null || !openingHours.Any())
            {
                return;
            }

            await _sqliteRepository.UpdateItemsAsync(openingHours).ConfigureAwait(false);
        }

        private async Task EnsureCenterLocationAddressId(Location centre)
        {
            // An address id of 0 is filled from the stored centre with the same Id. If the centre
            // is not stored, the address is left unchanged.
            if (centre?.Address != null && centre.Address.Id == 0)
            {
                var localCentre = await GetCentreLocation(centre.Id).ConfigureAwait(false);

                if (localCentre?.Address != null)
                {
                    // Example: an incoming centre with Address.Id 0 whose stored copy has address
                    // id 42. Both centre.Address.Id and centre.AddressId become 42. Any id other
                    // than 0 is kept as given.
                    centre.Address.Id = centre.AddressId = localCentre.Address.Id;
                }
            }
        }

        private async Task EnsureCenterLocationOptionsId(Location centre)
        {
            // Options get the same treatment as the address: an id of 0 takes the stored options
            // id.
            if (centre?.Options != null && centre.Options.Id == 0)
            {
                var localCentre = await GetCentreLocation(centre.Id).ConfigureAwait(false);

                if (localCentre?.Options != null)
                {
                    // Both the nested Options.Id and the flat OptionsId receive the stored id.
                    centre.Options.Id = centre.OptionsId = localCentre.Options.Id;
                }
            }
        }

        #endregion Location

        #region Countries

        public async Task<IEnumerable<Country>> GetCountries()
        {
            return await _sqliteRepository.GetItemsAsync<Country>().ConfigureAwait(false);
        }

        public async Task UpdateAllCountries(IEnumerable<Country> countries)
        {
            // Replace-all: every stored country is removed before the new ones are inserted.
            await _sqliteRepository.DeleteAllItems<Country>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(countries).ConfigureAwait(false);
        }

        #endregion Countries

        #region Languages

        public async Task<IEnumerable<LanguageDto>> GetLanguages()
        {
            return await _sqliteRepository.GetItemsAsync<LanguageDto>().ConfigureAwait(false);
        }

        public async Task UpdateLanguages(IEnumerable<LanguageDto> languages)
        {
            // LanguageDto is not in ResetAllTables, so the languages written here are kept after
            // LogOut.
            await _sqliteRepository.DeleteAllItems<LanguageDto>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(languages).ConfigureAwait(false);
        }

        #endregion Languages

        #region Absence

        /// <summary>
        /// Absence type sets and leave types need the server and throw at the call.
        /// </summary>
        public Task<IEnumerable<AbsenceTypeSet>> GetAbsenceTypeSets(string country, string type)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            return await _sqliteRepository.GetItemsAsync<AbsenceReason>().ConfigureAwait(false);
        }

        public Task<IEnumerable<LeaveType>> GetLeaveTypes(string legalEntity)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Membership Types

        public Task<IEnumerable<MembershipType>> GetMembershipTypes()
        {
            return _sqliteRepository.GetItemsAsync<MembershipType>();
        }

        public async Task UpdateMembershipTypes(IEnumerable<MembershipType> membershipTypes)
        {
            // Replace-all for membership types. MembershipType is also one of the tables
            // ResetAllTables clears.
            await _sqliteRepository.DeleteAllItems<MembershipType>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(membershipTypes).ConfigureAwait(false);
        }

        #endregion Membership Types

        #region County State Province

        public Task<IEnumerable<CountyStateProvinceDto>> GetCountyStateProvinces(string id)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region JobRoles

        /// <summary>
        /// Returns the whole JobRoleDto table.
        /// </summary>
        public Task<IEnumerable<JobRoleDto>> GetJobRoles()
        {
            return _sqliteRepository.GetItemsAsync<JobRoleDto>();
        }

        public async Task UpdateJobRoles(IEnumerable<JobRoleDto> jobRoles)
        {
            // Replace-all: every stored job role is deleted before the new ones are inserted.
            await _sqliteRepository.DeleteAllItems<JobRoleDto>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(jobRoles).ConfigureAwait(false);
        }

        #endregion

        #region BrandStaticReference

        public Task<IEnumerable<BrandStaticReferenceDto>> GetBrands()
        {
            return _sqliteRepository.GetItemsAsync<BrandStaticReferenceDto>();
        }

        public async Task UpdateBrands(IEnumerable<BrandStaticReferenceDto> brands)
        {
            await _sqliteRepository.DeleteAllItems<BrandStaticReferenceDto>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(brands).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes one brand option row and leaves the brand list alone.
        /// </summary>
        public Task UpdateBrandOptions(BrandOptionDto brandOption)
        {
            return _sqliteRepository.UpdateItemAsync(brandOption);
        }

        #endregion

        #region CorporateVentureStaticReference

        public Task<CorporateVentureStaticReferenceDto> GetCorporateVentureById(string id)
        {
            // Looks up one corporate venture by its key.
            return _sqliteRepository.GetItemAsync<CorporateVentureStaticReferenceDto, string>(id);
        }

        public async Task UpdateCorporateVentures(IEnumerable<CorporateVentureStaticReferenceDto> corporateVentures)
        {
            await _sqliteRepository.DeleteAllItems<CorporateVentureStaticReferenceDto>().ConfigureAwait(false);
            // The new rows are written with UpdateItemsAsync after DeleteAllItems, where most
            // replace-all methods here use InsertItemsAsync.
            await _sqliteRepository.UpdateItemsAsync(corporateVentures).ConfigureAwait(false);
        }

        #endregion

        #region CustomerTypes

        public async Task<IEnumerable<CustomerTypeDto>> GetCustomerTypes()
        {
            // Awaited without ConfigureAwait(false), so the method resumes on the caller's
            // captured context.
            return await _sqliteRepository.GetItemsAsync<CustomerTypeDto>();
        }

        public async Task UpdateCustomerTypes(IEnumerable<CustomerTypeDto> customerTypes)
        {
            await _sqliteRepository.DeleteAllItems<CustomerTypeDto>().ConfigureAwait(false);
            // Same delete-then-UpdateItemsAsync pattern as UpdateCorporateVentures.
            await _sqliteRepository.UpdateItemsAsync(customerTypes).ConfigureAwait(false);
        }

        #endregion

        #region ElectronicInvoicingDetails

        public Task<ElectronicInvoicingDetailsDto> GetElectronicInvoicingDetailsByCountry(string countryId)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region ProductTypeOptions and ProductTypeStaticReference

        public Task<IEnumerable<ProductTypeStaticReference>> GetProductTypes()
        {
            return _sqliteRepository.GetItemsAsync<ProductTypeStaticReference>();
        }

        public Task UpdateProductTypeOptions(ProductTypeOption productTypeOption)
        {
            // Writes one product type option row.
            return _sqliteRepository.UpdateItemAsync(productTypeOption);
        }

        public async Task UpdateAbsenceReasons(IEnumerable<AbsenceReason> absenceReasons)
        {
            // Replace-all for absence reasons. The table is also among those ResetAllTables
            // clears.
            await _sqliteRepository.DeleteAllItems<AbsenceReason>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(absenceReasons).ConfigureAwait(false);
        }

        public async Task UpdateProductTypes(IEnumerable<ProductTypeStaticReference> productTypes)
        {
            await _sqliteRepository.DeleteAllItems<ProductTypeStaticReference>().ConfigureAwait(false);
            // This insert is awaited without ConfigureAwait(false), unlike the delete before it.
            await _sqliteRepository.InsertItemsAsync(productTypes);
        }

        #endregion ProductTypeOptions and ProductTypeStaticReference

        #region Holidays

        public async Task<IEnumerable<Holiday>> GetPublicHolidays(string scheduleCode)
        {
            var holidays = await _sqliteRepository.GetItemsAsync<Holiday>().ConfigureAwait(false);
            // An exact string match on Schedule. A null scheduleCode matches holidays whose
            // Schedule is null.
            return holidays?.Where(item => item.Schedule == scheduleCode);
        }

        #endregion

        #region ReferenceData

        public async Task<IEnumerable<PublicKeyValuePair>> GetReferenceValues(string type)
        {
            var pairs = await _sqliteRepository.GetItemsAsync<PublicKeyValuePair>().ConfigureAwait(false);

            // A single table holds every set, and each pair belongs to a set through its Set
            // field.
            return pairs?.Where(pair => pair.Set == type);
        }

        public async Task UpdateReferenceValues(string type, IEnumerable<PublicKeyValuePair> values)
        {
            // Null or empty input leaves the set as it is.
            if (values == null || !values.Any())
            {
                return;
            }
            // Only the pairs in this set are replaced. Every new pair is stamped with the set name
            // before it is written.
            var existingItems = await GetReferenceValues(type).ConfigureAwait(false);

            foreach (var item in existingItems)
            {
                await _sqliteRepository.DeleteItemAsync(item).ConfigureAwait(false);
            }

            // Example: type A with two incoming pairs. The stored A pairs are deleted, then both
            // new pairs are written with Set A, whatever Set they carried before.
            foreach (var keyValuePair in values)
            {
                keyValuePair.Set = type;
                await _sqliteRepository.UpdateItemAsync(keyValuePair).ConfigureAwait(false);
            }
        }

        #endregion

        #region Currencies

        public async Task<IEnumerable<Currency>> GetCurrencies()
        {
            var currencies = await _sqliteRepository.GetItemsAsync<Currency>().ConfigureAwait(false);
            // Currencies are returned ordered by name.
            return currencies.OrderBy(a => a.Name);
        }

        public async Task<Currency> GetCurrencyById(string id)
        {
            return await _sqliteRepository.GetItemAsync<Currency, string>(id).ConfigureAwait(false);
        }

        public async Task UpdateCurrencies(IEnumerable<Currency> currencies)
        {
            // Replace-all: every stored currency is deleted before the new ones are inserted.
            await _sqliteRepository.DeleteAllItems<Currency>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(currencies).ConfigureAwait(false);
        }

        #endregion

        #region MembershipRegion

        /// <summary>
        /// Region and type lookups by id need the server and throw, though single rows can still be
        /// written below.
        /// </summary>
        public Task<MembershipRegion> GetMembershipRegionById(string regionId)
        {
            throw new NotSupportedException();
        }

        public Task<MembershipType> GetMembershipTypeById(string membershipTypeId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes one membership region row through the repository.
        /// </summary>
        public Task UpdateMembershipRegion(MembershipRegion membershipRegion)
        {
            return _sqliteRepository.UpdateItemAsync(membershipRegion);
        }

        public Task UpdateMembershipType(MembershipType membershipType)
        {
            return _sqliteRepository.UpdateItemAsync(membershipType);
        }

        public Task<CurrencyDecimalPrecision> GetDecimalPrecisionById(string currencyId)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region CreditReasons

        /// <summary>
        /// Being async, this reports its exception through the returned task.
        /// </summary>
        public async Task<IEnumerable<CreditReasonDto>> GetCreditReasons()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region OpsRoles

        public async Task<OpsRoleDto> GetOpsRoleById(string id)
        {
            // Reads one ops role by its key.
            return await _sqliteRepository.GetItemAsync<OpsRoleDto, string>(id).ConfigureAwait(false);
        }

        public async Task UpdateOpsRole(OpsRoleDto opsRole)
        {
            await _sqliteRepository.UpdateItemAsync(opsRole).ConfigureAwait(false);
        }

        #endregion

        #region Document Types

        public async Task<IEnumerable<DocumentType>> GetDocumentTypes()
        {
            return await _sqliteRepository.GetItemsAsync<DocumentType>().ConfigureAwait(false);
        }

        public async Task UpdateDocumentTypes(IEnumerable<DocumentType> documentTypes)
        {
            // Both calls are awaited without ConfigureAwait(false). The delete runs first, so
            // InsertOrUpdateItemsAsync starts from an empty table.
            await _sqliteRepository.DeleteAllItems<DocumentType>();

            await _sqliteRepository.InsertOrUpdateItemsAsync(documentTypes);
        }

        #endregion Document Types

        #region Legal Entities

        public async Task<IEnumerable<LegalEntityDto>> GetLegalEntities()
        {
            return await _sqliteRepository.GetItemsAsync<LegalEntityDto>().ConfigureAwait(false);
        }

        public async Task UpdateLegalEntities(IEnumerable<LegalEntityDto> legalEntities)
        {
            // LegalEntityDto is among the tables ResetAllTables clears, so legal entities written
            // here are removed at logout.
            await _sqliteRepository.DeleteAllItems<LegalEntityDto>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(legalEntities).ConfigureAwait(false);
        }
        #endregion

        #region OfflineSynchronization

        public async Task<IEnumerable<OfflineSynchronization>> GetLocalNotSyncedData()
        {
            // Returns every stored sync record. UpdateUserAbsenceRequests uses them to keep the
            // local rows that are still waiting to be sent.
            var result = await _sqliteRepository.GetItemsAsync<OfflineSynchronization>().ConfigureAwait(false);
            return result;

        }

        public async Task SetLocalNotSyncedData(OfflineSynchronization offlineSynchronization)
        {
            var existingItems = await _sqliteRepository.GetItemsAsync<OfflineSynchronization>().ConfigureAwait(false);
            // At most one earlier record that has a day status and no PENDING marker in
            // TeamStatusSync is removed before the new record is inserted.
            var itemToBeDeleted = existingItems.FirstOrDefault(x => x.EmployeeDayStatus != null && !x.TeamStatusSync.Contains("PENDING"));
            if (itemToBeDeleted != null)
                await _sqliteRepository.DeleteItemAsync(itemToBeDeleted).ConfigureAwait(false);

            await _sqliteRepository.InsertItemAsync(offlineSynchronization).ConfigureAwait(false);
        }

        public async Task DeleteSyncedRow(OfflineSynchronization offlineSynchronization)
        {
            // Deletes a record once it has been sent.
            await _sqliteRepository.DeleteItemAsync(offlineSynchronization).ConfigureAwait(false);
        }

        /// <summary>
        /// Same name as the sync-record overload, but this deletes from the EmployeePosition table.
        /// </summary>
        public async Task DeleteSyncedRow(EmployeePosition employeePosition)
        {
            await _sqliteRepository.DeleteItemAsync(employeePosition).ConfigureAwait(false);
        }

        public async Task<EmployeePosition> RegisterEmployeePosition(EmployeePosition employeePosition)
        {
            // A new pending id is always assigned, even when one is already set.
            employeePosition.Id = "PENDING" + Guid.NewGuid().ToString();

            // The new id is written back to the caller's object, which is then stored and
            // returned.
            await _sqliteRepository.UpdateItemAsync(employeePosition).ConfigureAwait(false);

            return employeePosition;
        }

        /// <summary>
        /// Same delete as DeleteSyncedRow(EmployeePosition).
        /// </summary>
        public async Task RemoveEmployeePosition(EmployeePosition employeePosition)
        {
            await _sqliteRepository.DeleteItemAsync(employeePosition).ConfigureAwait(false);
        }
        #endregion OfflineSynchronization

        #region Internet Users
        /// <summary>
        /// Internal user lookups need the server and throw at the call.
        /// </summary>
        public Task<EmployeeDetails> GetInternalUser()
        {
            throw new NotSupportedException();
        }

		public async Task<IEnumerable<EmployeeDetails>> GetUserTeam()
        {
            // Returns every stored EmployeeDetails row, which is the list UpdateUserTeam last
            // wrote.
            var employeeDetails = await _sqliteRepository.GetItemsAsync<EmployeeDetails>().ConfigureAwait(false);
            return employeeDetails;
        }

        public async Task UpdateUserTeam(IEnumerable<EmployeeDetails> teamMembers)
        {
            // The team list is replaced as a whole.
            await _sqliteRepository.DeleteAllItems<EmployeeDetails>().ConfigureAwait(false);
            await _sqliteRepository.InsertItemsAsync(teamMembers).ConfigureAwait(false);
        }

        /// <summary>
        /// Lookups by email address need the server and throw at the call.
        /// </summary>
        public Task<IEnumerable<InternalUser>> GetInternalUsers(string emailAddress)
        {
            throw new NotSupportedException();
        }

		public Task<UserInfo> GetUserByEmail(string email)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Validate Phone Number

        /// <summary>
        /// Phone validation needs the server and throws NotSupportedException at the call.
        /// </summary>
        public Task<PhoneValidationResponse> ValidatePhoneNumber(PhoneValidationRequest phoneValidationRequest)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
