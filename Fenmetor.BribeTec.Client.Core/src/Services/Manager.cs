/*
 * Acts as the single service the client code talks to for both sign-in and data, routing each call
 * to a remote API store, a local API store, or both. The choice rests on the NetworkAvailable flag
 * kept in settings. Most reference reads check the local store first and fall back to the remote
 * one, writing the result back; some operational reads go remote-first when online and refresh the
 * local copy. Absence requests, day statuses and positions are saved locally first, then sent
 * remotely when online, or else queued as OfflineSynchronization rows that
 * StartWithOfflineSynchronization replays after a connectivity probe succeeds. AuthToken, User and
 * ReferenceTranslator are shared state pushed into both stores, and InitializeAsync must run after
 * sign-in so User and the cached reference data exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Client.Helpers.Core;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Common;
using Fenmetor.BribeTec.Common.Exceptions;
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
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using ElectronicInvoicingDetailsDto = Fenmetor.BribeTec.Common.Data.Service.ElectronicInvoicingDetailsDto;
using EmployeeDayStatus = Fenmetor.BribeTec.Common.Data.EmployeeDayStatus;
using EmployeeDetails = Fenmetor.BribeTec.Common.Data.EmployeeDetails;
using Exception = System.Exception;
using IAuthorizationService = Fenmetor.BribeTec.Common.Services.IAuthorizationService;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// Implements both contracts so one object serves sign-in and data calls. Members that only
    /// make sense on the local store (the Update*, Remove* and sync-table methods) throw
    /// NotSupportedException here; callers reach those through the internal stores instead.
    /// </summary>
    public class Manager : IAuthorizationService, IApiService
    {
        /// <summary>
        /// Backing field for AuthToken; the setter copies any change into both API stores and the
        /// remote authorization service.
        /// </summary>
        private string _authToken;
        /// <summary>
        /// Backing field for User. It is replaced only when a non-null value with a different
        /// EmployeeId is assigned, and LogOut clears it directly.
        /// </summary>
        private UserInfo _userInfo;

        private readonly IToastMessageHelper _toastMessageHelper;
        /// <summary>
        /// Both stores are picked in the constructor by matching their ApiType text, so they stay
        /// null if no injected service reports the expected name.
        /// </summary>
        private readonly IApiService _remoteApiStore;
        private readonly IApiService _localApiStore;
        private readonly IAuthorizationService _remoteAuthorizationService;
        /// <summary>
        /// Holds the same object as _localApiStore, cast to the authorization contract, so the
        /// local store must implement both interfaces.
        /// </summary>
        private readonly IAuthorizationService _localAuthorizationService;
        private readonly ISettingsService _settingsService;
        private readonly INavigationStore _navigationStore;
        private readonly IFormatSourceFactory _formatSourceFactory;
        private readonly IDeviceTypeService _deviceTypeService;
        private readonly IUserActivityTracker _userActivityTracker;
        private readonly IDaysScheduleService _daysScheduleService;

        private readonly IConfiguration _configuration;
        private readonly ITranslator _translator;

        /// <summary>
        /// Stays null until InitializeAsync finishes; most methods that use it check for null first
        /// and skip the translation step when it is missing.
        /// </summary>
        private IReferenceTranslator _referenceTranslator;

        /// <summary>
        /// Used only to check whether a cached access token is still valid during sign-in.
        /// </summary>
        private IRestService _restService;

        /// <summary>
        /// Both expiry values are counted in days from a stored date. For example, a cache stamped
        /// on day D is treated as stale once D + 7 falls before today.
        /// </summary>
        private const int SamanageCacheExpirationInDays = 7;
        private const int CacheExpirationInDays = 7;

        /// <summary>
        /// Plain pass-through with no network check, so exceptions from the remote store reach the
        /// caller.
        /// </summary>
        public Task<PinAssignmentDto> GetWorldKeyPin(string userId, string locationId)
        {
            return _remoteApiStore.GetWorldKeyPin(userId, locationId);
        }

        public Task<PinAssignmentDto> RequestNewWorldKeyPin(string userId, string locationNumber)
        {
            return _remoteApiStore.RequestNewWorldKeyPin(userId, locationNumber);
        }

        public async Task<IEnumerable<InventoryDto>> GetCentreInventories(string centreNumber, DateTime fromDate,
            DateTime toDate, int productTypeId = -1, bool includeBooked = true)
        {
            // Starts with an empty sequence so that both the offline case and a failed remote call
            // return an empty list rather than null.
            var results = Enumerable.Empty<InventoryDto>();

            if (!NetworkAvailable)
            {
                return results;
            }

            try
            {
                // The default productTypeId of -1 and includeBooked are passed through unchanged;
                // any filtering is decided by the remote store.
                results = await _remoteApiStore.GetCentreInventories(centreNumber, fromDate, toDate, productTypeId,
                    includeBooked).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The error is only tracked. The caller still gets the empty sequence and cannot
                // tell a failure apart from a centre with no inventory.
                Telemetry.TrackError(ex);
            }

            return results;
        }

        public async Task<IEnumerable<InventoryDto>> GetAllCentreInventories(string centreNumber, DateTime fromDate,
            DateTime toDate, int[] productTypeIds = null)
        {
            // Same contract as GetCentreInventories: offline or failing calls yield an empty
            // sequence, and a null productTypeIds array is passed on as is.
            var results = Enumerable.Empty<InventoryDto>();

            if (!NetworkAvailable)
            {
                return results;
            }

            try
            {
                results = await _remoteApiStore.GetAllCentreInventories(centreNumber, fromDate, toDate, productTypeIds)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }

            return results;
        }

        public async Task<InventoryDto> GetParkingInventory(string locationNumber, DateTime @from, DateTime to,
            int pageDepth)
        {
            // Unlike the inventory list methods, this one signals both offline and failure with
            // null rather than an empty value.
            if (!NetworkAvailable)
            {
                return null;
            }

            try
            {
                return await _remoteApiStore.GetParkingInventory(locationNumber, @from, to, pageDepth)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                return null;
            }
        }

        public Task<InventoryDto> GetInventory(int inventoryId)
        {
            // Returns an already completed task holding null when offline. Online, the remote task
            // is returned directly, so its exceptions reach the caller unchanged.
            if (!NetworkAvailable)
            {
                return Task.FromResult<InventoryDto>(null);
            }

            return _remoteApiStore.GetInventory(inventoryId);
        }

        /// <summary>
        /// Implementation loads employee's absence requests directly from
        /// the 'live' rather than cached source as this is what is desired
        /// over using stale data when the network is available.
        /// </summary>
        public async Task<IEnumerable<AbsenceRequest>> GetEmployeeAbsenceRequests(Continuation token)
        {
            // Offline the result is null, not empty, and no local fallback is read for this
            // overload.
            var results = NetworkAvailable
                ? await _remoteApiStore.GetEmployeeAbsenceRequests(token).ConfigureAwait(false)
                : null;

            // The local copy is replaced only by a non-empty first page (NextPage == 0). A null
            // token, a later page or an empty result leaves the cache untouched. For example, page
            // 0 with 20 items overwrites the cache, and page 1 does not.
            if (results?.Any() == true && token?.NextPage == 0)
            {
                await _localApiStore.UpdateAllUserAbsenceRequests(results).ConfigureAwait(false);
            }

            return results;
        }

        public async Task<List<AbsenceRequest>> GetEmployeeAbsenceRequests(DateTime? fromDate, DateTime? toDate)
        {
            List<AbsenceRequest> absenceRequests;
            if (!NetworkAvailable)
            {
                // Offline reads use the local store with the original range and no end-of-day
                // adjustment.
                absenceRequests =
                    await _localApiStore.GetEmployeeAbsenceRequests(fromDate, toDate).ConfigureAwait(false);
            }
            else
            {
                DateTime? protonToDate = toDate;
                // A single-day query whose start and end are equal is widened to cover the rest of
                // that day. A start and end both at midnight become midnight to 23:59:59 of the
                // same day. If the start carries a time of day, the end moves to the same time
                // plus 23:59:59. The HasValue check ensures Equals compares two real values.
                if (fromDate.HasValue && fromDate.Equals(toDate))
                    protonToDate = fromDate.Value.Add(new TimeSpan(23, 59, 59));

                absenceRequests =
                    await _remoteApiStore.GetEmployeeAbsenceRequests(fromDate, protonToDate).ConfigureAwait(false);
            }

            return absenceRequests;
        }

        public async Task<IEnumerable<AbsenceRequest>> GetAbsenceRequestsForDay(DateTime date)
        {
            IEnumerable<AbsenceRequest> absenceRequests;

            if (!NetworkAvailable)
            {
                // Local results are returned as stored. Only the remote branch below filters by
                // date.
                absenceRequests = await _localApiStore.GetAbsenceRequestsForDay(date).ConfigureAwait(false);
            }
            else
            {
                // The remote results can include requests that do not cover the requested day, so
                // they are filtered afterwards.
                absenceRequests = await _remoteApiStore.GetAbsenceRequestsForDay(date).ConfigureAwait(false);
                if (absenceRequests?.Any() == true)
                {
                    // The day is converted with DateTimeHelper.AsUtc and truncated to midnight
                    // before each request checks whether it contains it.
                    var requestDate = DateTimeHelper.AsUtc(date).Date;
                    absenceRequests = absenceRequests.Where(request => request.ContainsDate(requestDate));
                }
            }

            return absenceRequests;
        }

        public Task<IEnumerable<AbsenceRequestDay>> GetAbsenceRequestDays(string absenceRequestId)
        {
            throw new NotSupportedException();
        }

        public async Task<AbsenceRequest> RegisterEmployeeTimeOff(AbsenceRequest request)
        {
            // Normalises the request before it is stored anywhere. It is stamped with the current
            // employee, marked PENDING, given copies of the reason fields, and given UTC start and
            // end dates. Reason, StartDate and EndDate are dereferenced directly here, so they
            // must be set whenever a request is passed in.
            if (request != null)
            {
                request.EmployeeNumber = User.EmployeeId;
                request.Status = "PENDING";
                request.ReasonMessage = request.Reason?.Name;
                request.ReasonId = request.Reason?.ReasonCode;
                request.LocalReasonId = request.Reason.LocalId;
                request.StartDate = DateTimeHelper.AsUtc(request.StartDate.Value);
                request.EndDate = DateTimeHelper.AsUtc(request.EndDate.Value);
            }

            // The request is stored locally first in both modes. The returned local record
            // supplies the Id used later to swap in the server's copy.
            var localStore =
                await _localApiStore.RegisterEmployeeTimeOff(request).ConfigureAwait(false);

            if (NetworkAvailable)
            {
                using (var telemetry = Telemetry.CreateTracker("BookTimeOff", "RegisterEmployeeTimeOff"))
                {
                    // Captured before the remote call so the telemetry message records the request
                    // as sent, next to the server's version.
                    var message = BuildMessageInfo(request);
                    var newAbsenceRequest =
                        await _remoteApiStore.RegisterEmployeeTimeOff(request).ConfigureAwait(false);

                    // An empty Id from the remote store is treated as failure. The method returns
                    // null, the local record remains, and this branch queues no offline entry.
                    if (string.IsNullOrEmpty(newAbsenceRequest?.Id))
                    {
                        // Server Error
                        return null;
                    }

                    // Passes the local record's Id so the local store can replace its provisional
                    // row with the server's version.
                    await _localApiStore.UpdateAbsenceRequest(newAbsenceRequest, localStore?.Id)
                        .ConfigureAwait(false);

                    var newmessage = BuildMessageInfo(newAbsenceRequest);
                    telemetry.SetStatusAndMessage(true, " Local " + message + " Remote " + newmessage);
                }
            }
            else
            {
                // Offline, the request is queued for later replay and the user sees the translated
                // offline message.
                await AddRequestToOfflineTable(request, "RegisterEmployeeTimeOff",
                    _translator.Translate("BookTimeOff_OfflineMessage")).ConfigureAwait(false);
            }

            // Returns the normalised input request in both branches, not the server's copy, so
            // callers do not see a server-assigned Id here.
            return request;
        }

        public Task UpdateAllUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<AbsenceRequest>> UpdateUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests)
        {
            throw new NotSupportedException();
        }

        public Task UpdateAbsenceRequest(AbsenceRequest request, string requestId)
        {
            throw new NotSupportedException();
        }

        public Task RemoveAbsenceRequest(AbsenceRequest request)
        {
            throw new NotSupportedException();
        }

        public async Task<List<AbsenceRequest>> GetTeamAbsenceRequests(DateTime? dateTime)
        {
            // No network check. The remote result is fetched and written over the local team
            // absences before it is returned.
            var userAbsenceRequests = await _remoteApiStore.GetTeamAbsenceRequests(dateTime).ConfigureAwait(false);
            await _localApiStore.UpdateTeamAbsenceRequests(userAbsenceRequests).ConfigureAwait(false);
            return userAbsenceRequests;
        }

        public Task UpdateTeamAbsenceRequests(List<AbsenceRequest> userAbsenceRequests)
        {
            throw new NotSupportedException();
        }

        private static string BuildMessageInfo(AbsenceRequest absenceRequest)
        {
            // Builds a one-line telemetry description. Every access is null-conditional, so a null
            // request produces the labels with empty values.
            var days = new StringBuilder();
            // Days may be null here, in which case no dates are appended.
            foreach (var item in absenceRequest?.Days ?? Enumerable.Empty<AbsenceRequestDay>())
            {
                // Day dates are appended back to back with no separator after the summary fields.
                days.Append(item?.Date);
            }

            return " Id " + absenceRequest?.Id + " EmployeeId: " + absenceRequest?.EmployeeNumber + " Days: " +
                   absenceRequest?.Days?.Count +
                   " StartDate " + absenceRequest?.StartDate + " EndDate " + absenceRequest?.EndDate + " Reason " +
                   absenceRequest?.Reason?.Name + days;
        }

        /// <summary>
        /// A changed token is passed to both stores and to the sign-in service, so local and remote
        /// calls, and the sign-out, always run with the same token.
        /// </summary>
        public string AuthToken
        {
            get => _authToken;
            set
            {
                // Propagation happens only on an actual change, so re-assigning the same token
                // does no work. Setting null clears the token in every dependent service.
                if (_authToken != value)
                {
                    _authToken = value;
                    _localApiStore.AuthToken = value;
                    _remoteApiStore.AuthToken = value;
                    _remoteAuthorizationService.AuthToken = value;
                }
            }
        }

        public UserInfo User
        {
            get => _userInfo;
            set
            {
                // Null is ignored, and so is any value whose EmployeeId matches the current user.
                // A fresh UserInfo for the same employee does not replace the stored instance. For
                // example, assigning an updated object for employee 42 while 42 is signed in keeps
                // the old object and its fields.
                if (value != null && _userInfo?.EmployeeId != value.EmployeeId)
                {
                    _userInfo = value;
                    _localApiStore.User = value;
                    _remoteApiStore.User = value;
                }
            }
        }

        /// <summary>
        /// Separate from User. It is written by the remote-lookup continuation in
        /// GetCurrentlySignedInUserDetailsAsync and by InitializeAsync, and is not cleared by
        /// LogOut.
        /// </summary>
        public UserInfo CurrentUser { get; set; }

        public DateTime IsUserValidCheckDate
        {
            // Persisted through the settings service, using the property name as both key and
            // group. It reads DateTime.MinValue until CheckUserIsActive first succeeds.
            get => _settingsService.GetValue(nameof(IsUserValidCheckDate), DateTime.MinValue,
                nameof(IsUserValidCheckDate));
            set => _settingsService.AddOrUpdateValue(nameof(IsUserValidCheckDate), value,
                nameof(IsUserValidCheckDate));
        }

        /// <summary>
        /// Set at the start of AuthenticateUserAsync and cleared before each of its returns, so
        /// other code can tell a sign-in is in progress.
        /// </summary>
        public bool IsUserAuthenticating { get; set; }

        /// <summary>
        /// Wrap the offline login and enables combination with the remote service
        /// </summary>
        /// <returns>Task for authentication</returns>
        public async Task<UserAccount> AuthenticateUserAsync()
        {
            // Sign-in tries the locally cached account first. When online, a cached account is
            // accepted only if its token passes the REST check and the employee is still active.
            // Otherwise a remote sign-in runs. When offline, a cached account is accepted without
            // validation.
            IsUserAuthenticating = true;

            using (var telemetry = Telemetry.CreateTracker("Authorization", "AuthenticateUserAsync"))
            {
                // The cached account is read even when online, because a valid cached login avoids
                // an interactive remote sign-in.
                var userAccount = await _localAuthorizationService.AuthenticateUserAsync().ConfigureAwait(false);
                if (NetworkAvailable)
                {
                    if (userAccount != null)
                    {
                        // Check if token in Device has expired.
                        var tokenValid = await _restService.CheckTokenIsValid(userAccount.AccessToken)
                            .ConfigureAwait(false);

                        if (tokenValid)
                        {
                            // The token must be installed before CheckUserIsActive, because that
                            // check calls the remote store, which needs it.
                            AuthToken = userAccount.AccessToken;
                            tokenValid = await CheckUserIsActive().ConfigureAwait(false);
                        }

                        if (tokenValid)
                        {
                            AuthToken = userAccount.AccessToken;
                            IsUserAuthenticating = false;
                            // A successful cached login broadcasts AuthenticatedEvent with
                            // IsLocalCacheLogin true and no email, then returns at once, skipping
                            // the device-specific steps below.
                            MessagingCenter.Send(
                                new AuthenticatedEvent {IsLocalCacheLogin = true}, AuthenticatedEvent.EventName);
                            return userAccount;
                        }
                    }

                    // Reached when online and the cached account is missing, its token failed the
                    // check, or the user was found inactive.
                    userAccount = await _remoteAuthorizationService.AuthenticateUserAsync().ConfigureAwait(false);

                    if (userAccount == null) // Internal Server Error
                    {
                        telemetry.SetStatusAndMessage(false, "Could not authenticate - Internal Server Error");
                        IsUserAuthenticating = false;
                        return null;
                    }

                    // Installed before the activity check for the same reason as the cached path:
                    // the remote calls inside it need the new token.
                    AuthToken = userAccount.AccessToken;

                    if (!await CheckUserIsActive().ConfigureAwait(false))
                    {
                        telemetry.SetStatusAndMessage(false, "Employee is not active");
                        IsUserAuthenticating = false;
                        return null;
                    }

                    // This code is only executed if the login was made without cache.
                    var user = await GetCurrentlySignedInUserDetailsAsync();

                    // The user details are looked up here, and that lookup throws
                    // AuthenticationException if neither store can supply a user. The event
                    // therefore carries the email of a fresh, non-cached login.
                    MessagingCenter.Send(
                        new AuthenticatedEvent {UserEmail = user.Email, IsLocalCacheLogin = false},
                        AuthenticatedEvent.EventName);

                    // Only phones persist the account from a remote sign-in. Other devices instead
                    // start activity tracking when the tracker asks for it.
                    if (_deviceTypeService.CurrentDeviceType == DeviceType.Phone)
                    {
                        await _localAuthorizationService.UpdateUserAccount(userAccount).ConfigureAwait(false);
                    }
                    else if (_userActivityTracker.ShouldTrackUserActivity)
                    {
                        _userActivityTracker.StartTrackingUserActivity();
                    }
                }
                else if (!NetworkAvailable && userAccount == null)
                {
                    telemetry.SetStatusAndMessage(false, "No Internet Connection");
                    IsUserAuthenticating = false;
                    return null;
                }

                // Reached after a successful remote login, or offline with a cached account. In
                // the offline case the cached token is installed without any validity check.
                AuthToken = userAccount.AccessToken;
                IsUserAuthenticating = false;
                return userAccount;
            }
        }

        public async Task<bool> CheckUserIsActive()
        {
            // Loads the signed-in user first if none is held or it lacks an EmployeeId. Assigning
            // through the User setter means a result for the same EmployeeId does not replace the
            // current instance.
            if ((User == null || User.EmployeeId == null))
            {
                User = await GetCurrentlySignedInUserDetailsAsync().ConfigureAwait(false);
            }

            // The employee record comes straight from the remote store. A missing or inactive
            // employee makes the whole check fail.
            var employee = await GetInternalUser().ConfigureAwait(false);

            if (employee == null || !employee.IsActive || User == null)
            {
                // Crash out if user is not active
                return false;
            }

            // Looks up the user by email so the location list and HasFullAccess can be copied onto
            // the current User. A null result skips that enrichment without failing the check.
            var user = await GetUserByEmail(User?.Email).ConfigureAwait(false);

            if (user != null)
            {
                InitializeUserLocations(user);
                User.HasFullAccess = user.HasFullAccess;
            }

            // If either name is empty or the user is marked inactive, all three fields are
            // overwritten together from the employee record.
            if (string.IsNullOrEmpty(User.FirstName) ||
                string.IsNullOrEmpty(User.LastName) ||
                !User.IsActive)
            {
                User.FirstName = employee.FirstName;
                User.LastName = employee.LastName;
                User.IsActive = employee.IsActive;
            }

            // The enriched user is persisted locally so a later offline or cached login sees the
            // same names, locations and access flag.
            await _localAuthorizationService.UpdateUserDetails(User).ConfigureAwait(false);

            // Stamps the successful check time, in UTC, into settings.
            IsUserValidCheckDate = DateTimeHelper.AsUtc(DateTime.Now);

            return true;
        }

        public async Task<EmployeeDetails> GetCurrentEmployee()
        {
            // Returns null without a remote call when no user is signed in.
            if (User == null)
            {
                return null;
            }

            return await GetInternalUser();
        }

        public async Task UpdateUserAccount(UserAccount account)
        {
            // Proton does not return the refresh Token. Need to persist changes for Phone uses only.
            if (_deviceTypeService.CurrentDeviceType == DeviceType.Phone)
            {
                // Only phone devices persist account changes to the local store; other device
                // types ignore this call.
                await _localAuthorizationService.UpdateUserAccount(account).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Log out the current user and clear information from the device
        /// </summary>
        /// <returns>Task for the logout function (void return from IAuthorizationService)</returns>
        public async Task LogOut()
        {
            // The local sign-out runs first. The remote one is then started, and only afterwards
            // is the token cleared in every service through the AuthToken setter.
            await _localAuthorizationService.LogOut().ConfigureAwait(false);
            _remoteAuthorizationService.LogOut().ConfigureAwait(false);

            AuthToken = null;

            // Device type and activity tracking are reset so the next sign-in decides them again.
            _deviceTypeService.ForgetDeviceType();
            if (_userActivityTracker.IsTrackingUserActivity)
            {
                _userActivityTracker.StopTrackingUserActivity();
            }

            // Resetting the stamp to MinValue makes the next InitializeAsync treat the static
            // reference data as expired and reload it when online.
            StaticCacheDate = DateTime.MinValue;
            // Cleared through the field because the User setter ignores null; the stores are
            // cleared the same way for the same reason.
            _userInfo = null;
            _localApiStore.User = null;
            _remoteApiStore.User = null;
        }

        /// <summary>
        /// Get the currently signed in user's details
        /// </summary>
        /// <returns>Task containing the current users info</returns>
        public async Task<UserInfo> GetCurrentlySignedInUserDetailsAsync()
        {
            // When online, the remote lookup starts before the local read so both run at once. The
            // local result wins if it exists, while the remote continuation still refreshes
            // CurrentUser and the local store when it completes.
            Task<UserInfo> remoteUserTask = null;
            if (NetworkAvailable)
            {
                remoteUserTask =
                    _remoteAuthorizationService.GetCurrentlySignedInUserDetailsAsync()
                        .ContinueWith(task =>
                        {
                            // The continuation converts a faulted or empty remote result into null
                            // instead of rethrowing, so awaiting it below normally yields a user
                            // or null.
                            if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                            {
                                CurrentUser = task.Result;
                                _localAuthorizationService.UpdateUserDetails(CurrentUser);
                                return CurrentUser;
                            }

                            return null;
                        });
            }

            var user = await _localAuthorizationService.GetCurrentlySignedInUserDetailsAsync().ConfigureAwait(false);

            if (user == null)
            {
                // With no local user and no remote lookup started (offline), the method cannot
                // produce a user and throws instead of returning null.
                if (remoteUserTask == null)
                {
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        {"Message", "Manager.GetCurrentlySignedInUserDetailsAsync: Remote Task Null"}
                    });
                    throw new AuthenticationException("Application could not authenticate the user");
                }

                try
                {
                    // Waits for the continuation started above. A null result falls through to the
                    // User assignment, which ignores null.
                    user = await remoteUserTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackError(ex);
                    throw new AuthenticationException("Application could not authenticate the user", ex);
                }
            }

            // Assigned through the setter, so the stores are updated only when this is a different
            // employee.
            User = user;

            return user;
        }

        /// <summary>
        /// Update a users in the persistent store
        /// </summary>
        /// <returns>Task for the update function (void return from IAuthorizationService)</returns>
        public async Task UpdateUserDetails(UserInfo userInfo)
        {
            // Writes only to the local store; the remote service is not updated here.
            await _localAuthorizationService.UpdateUserDetails(userInfo).ConfigureAwait(false);
        }

        private void InitializeUserLocations(UserInfo user)
        {
            // Initialize with an empty list if null
            user.LocationNumbers = user.LocationNumbers ?? new List<int>();

            if (int.TryParse(User.HomeCenterId, out int homeCenter) &&
                !user.LocationNumbers.Contains(homeCenter))
            {
                user.LocationNumbers.Add(homeCenter);
            }

            if (!user.LocationNumbers.Contains(user.UserHomeLocationNumber))
            {
                user.LocationNumbers.Add(user.UserHomeLocationNumber);
            }

            if (!user.LocationNumbers.Contains(user.UserDefaultLocationNumber))
            {
                user.LocationNumbers.Add(user.UserDefaultLocationNumber);
            }

            // The current User receives the same list instance that was built on the fetched user.
            User.LocationNumbers = user.LocationNumbers;
        }

        public async Task<FreeVisits> GetBusinessLoungeVisits(string contactId)
        {
            // No network check; remote errors reach the caller.
            return await _remoteApiStore.GetBusinessLoungeVisits(contactId).ConfigureAwait(false);
        }

        public Task<BusinessLoungeFreeVisitInfo> GetBusinessLoungeFreeVisitInfo(string contactId)
        {
            // No offline version for now
            if (!NetworkAvailable)
            {
                // Offline returns a completed task holding null instead of reading any local copy.
                return Task.FromResult<BusinessLoungeFreeVisitInfo>(null);
            }

            return _remoteApiStore.GetBusinessLoungeFreeVisitInfo(contactId);
        }

        public Task<BreTemplateDto> GetAmendAgreementBusinessRules(Agreement agreement,
            AmendAgreementAction amendAgreementAction)
        {
            // The business-rule lookups below pass straight to the remote store with no network
            // check and no caching.
            return _remoteApiStore.GetAmendAgreementBusinessRules(agreement, amendAgreementAction);
        }

        public Task<BreTemplateDto> GetLogTaskBusinessRules(LogTaskAction logTaskAction, string locationNumber,
            string accountId)
        {
            return _remoteApiStore.GetLogTaskBusinessRules(logTaskAction, locationNumber, accountId);
        }

        public Task<BreTemplateDto> GetContactBusinessRules(Contact contact, string locationNumber)
        {
            return _remoteApiStore.GetContactBusinessRules(contact, locationNumber);
        }

        public Task<BreTemplateDto> GetCompanyBusinessRules(string locationNumber, string accountId)
        {
            return _remoteApiStore.GetCompanyBusinessRules(locationNumber, accountId);
        }

        public async Task<AccountDto> GetAccountExtended(string id)
        {
            // The account and contact methods below return null (or false) offline instead of
            // queuing the change, so offline edits are not kept.
            return NetworkAvailable ? await _remoteApiStore.GetAccountExtended(id).ConfigureAwait(false) : null;
        }

        public async Task<AccountDto> UpdateAccount(AccountDto account)
        {
            return NetworkAvailable ? await _remoteApiStore.UpdateAccount(account).ConfigureAwait(false) : null;
        }

        public async Task<AccountDto> UpdateAccountAsync(AccountDto account, CancellationToken cancellationToken)
        {
            return NetworkAvailable
                ? await _remoteApiStore.UpdateAccountAsync(account, cancellationToken).ConfigureAwait(false)
                : null;
        }

        public async Task<Account> CreateAccount(Account account)
        {
            return NetworkAvailable ? await _remoteApiStore.CreateAccount(account).ConfigureAwait(false) : null;
        }

        public async Task<Contact> CreateContact(Contact contact)
        {
            return NetworkAvailable ? await _remoteApiStore.CreateContact(contact).ConfigureAwait(false) : null;
        }

        public async Task<string> AddContactToExistingAccount(string accountId, Contact contact,
            CancellationToken cancellationToken)
        {
            return NetworkAvailable
                ? await _remoteApiStore.AddContactToExistingAccount(accountId, contact, cancellationToken)
                    .ConfigureAwait(false)
                : null;
        }

        public async Task<bool> UpdateContactToExistingAccount(Contact contact, CancellationToken cancellationToken)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.UpdateContactToExistingAccount(contact, cancellationToken)
                    .ConfigureAwait(false);
            }

            return false;
        }

        public async Task<IEnumerable<Account>> GetCustomerAccounts(string name, string countryCode, string accountType)
        {
            return NetworkAvailable
                ? await _remoteApiStore.GetCustomerAccounts(name, countryCode, accountType).ConfigureAwait(false)
                : null;
        }

        public async Task<IEnumerable<Account>> GetCustomerAccounts(string locationNumber, string name)
        {
            // This overload, unlike the three-argument one, has no network check, so offline calls
            // go to the remote store anyway.
            return await _remoteApiStore.GetCustomerAccounts(locationNumber, name).ConfigureAwait(false);
        }

        public Task<Contact> GetContact(string id)
        {
            return _remoteApiStore.GetContact(id);
        }

        public async Task<Contact> GetContactExtended(string id)
        {
            // After loading the contact, the primary card's CardType text is filled in from the
            // "CardType" reference values. A single string argument selects the public
            // GetReferenceValues(string), which reads the cache and falls back to the remote
            // store.
            var contact = await _remoteApiStore.GetContactExtended(id).ConfigureAwait(false);

            if (contact != null && contact.PaymentCards != null && contact.PaymentCards.Any())
            {
                var paymentCard =
                    contact.PaymentCards.FirstOrDefault(x => x.IsPrimaryCard);
                // The card types are loaded whenever the contact has any cards, even if none of
                // them is marked primary.
                var cardTypes =
                    await GetReferenceValues("CardType").ConfigureAwait(false);
                if (paymentCard != null)
                {
                    // Matches on the card type Id rendered as text. An unmatched Id sets CardType
                    // to null.
                    paymentCard.CardType =
                        cardTypes.FirstOrDefault(x => x.Id == paymentCard.CardTypeId.ToString())?.Description;
                }
            }

            return contact;
        }

        public Task<AccountNoteDto> GetAccountNote(string id)
        {
            // Offline returns a completed task holding null.
            return NetworkAvailable ? _remoteApiStore.GetAccountNote(id) : Task.FromResult<AccountNoteDto>(null);
        }

        public Task<Contact> GetContactByTitanId(string id)
        {
            // For a null or empty id the method returns null itself rather than a task, so callers
            // must check the id before awaiting the result.
            return string.IsNullOrEmpty(id) ? null : _remoteApiStore.GetContactByTitanId(id);
        }

        public Task<Account> GetAccount(string id)
        {
            return _remoteApiStore.GetAccount(id);
        }

        public async Task<IEnumerable<CustomerSearchResult>> SearchCustomers(string searchText,
            CustomerSearchParams customerSearchParams)
        {
            return await _remoteApiStore.SearchCustomers(searchText, customerSearchParams).ConfigureAwait(false);
        }

        public async Task<IEnumerable<CustomerSearchResult>> SearchAccounts(string searchText,
            CustomerSearchParams customerSearchParams)
        {
            return await _remoteApiStore.SearchAccounts(searchText, customerSearchParams).ConfigureAwait(false);
        }

        public Task<IEnumerable<MembershipDto>> GetContactMemberships(string contactId)
        {
            return _remoteApiStore.GetContactMemberships(contactId);
        }

        public async Task<string> CreateAccountWithContact(AccountWithContact accountWithContact,
            CancellationToken cancellationToken)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.CreateAccountWithContact(accountWithContact, cancellationToken)
                    .ConfigureAwait(false);
            }

            return null;
        }

        public async Task<IEnumerable<Account>> GetAccountsForContact(string contactId)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.GetAccountsForContact(contactId).ConfigureAwait(false);
            }

            return null;
        }

        public async Task<IEnumerable<Contact>> GetContactsByAcccountId(string accountId)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.GetContactsByAcccountId(accountId).ConfigureAwait(false);
            }

            return null;
        }

        public async Task<IEnumerable<MembershipDto>> GetMembershipsByContactId(string contactId)
        {
            IEnumerable<MembershipDto> memberships;
            // Memberships come from the remote store. Each one is then enriched with a location
            // name, its region and its type.
            memberships = await _remoteApiStore.GetMembershipsByContactId(contactId).ConfigureAwait(false);

            // Per-call lookup tables keyed by id, so each distinct region and membership type is
            // fetched once per call however many memberships share it.
            var membershipRegions = new Dictionary<int, MembershipRegion>();
            var membershipTypes = new Dictionary<int, MembershipType>();

            // Countries are read through the cache-aside GetCountries, so the local copy is used
            // when present.
            var countries = await GetCountries();

            foreach (var membership in memberships)
            {
                if (!string.IsNullOrWhiteSpace(membership.CountryIsoCode))
                {
                    // The membership's ISO code is compared with each country's three-letter code.
                    // No match leaves Location null.
                    membership.Location =
                        countries.FirstOrDefault(item => item.CountryIsoCode3 == membership.CountryIsoCode)?.Name;
                }

                // Get Membership Region
                if (!membershipRegions.TryGetValue(membership.RegionId, out var membershipRegion))
                {
                    // A null region returned by the remote store is cached in the table too, so
                    // later memberships with the same RegionId are not retried.
                    membershipRegion = await _remoteApiStore.GetMembershipRegionById(membership.RegionId.ToString())
                        .ConfigureAwait(false);
                    membershipRegions.Add(membership.RegionId, membershipRegion);
                }

                membership.MembershipRegion = membershipRegion;

                // The region named "Global" is shown as "All"; every other region shows its own
                // name.
                if (membership.MembershipRegion?.Name == "Global")
                {
                    membership.Region = "All";
                }
                else
                {
                    membership.Region = membership.MembershipRegion?.Name;
                }

                // A membership with no resolved country whose region code starts with "XX", in any
                // letter case, is labelled with the location "Global".
                if (string.IsNullOrEmpty(membership.Location) && membership.MembershipRegion != null &&
                    membership.MembershipRegion.Code.StartsWith("XX", StringComparison.OrdinalIgnoreCase))
                {
                    membership.Location = "Global";
                }

                // Get Membership Type
                if (!membershipTypes.TryGetValue(membership.MembershipTypeId, out var membershipType))
                {
                    // Membership types are resolved like regions, one remote fetch per distinct
                    // MembershipTypeId.
                    membershipType = await _remoteApiStore.GetMembershipTypeById(membership.MembershipTypeId.ToString())
                        .ConfigureAwait(false);
                    membershipTypes.Add(membership.MembershipTypeId, membershipType);
                }

                membership.MembershipType = membershipType;
            }

            return memberships;
        }

        public async Task<AccountDto> GetAccountByTitanCompanyId(string companyId)
        {
            return await _remoteApiStore.GetAccountByTitanCompanyId(companyId).ConfigureAwait(false);
        }

        public async Task<Dictionary<long, string>> GetAccountsNamesByTitanId(List<long> titanIds)
        {
            if (!NetworkAvailable)
            {
                // Offline returns null. GetExtendedShortStayBookings relies on this to leave
                // company names unset.
                return null;
            }

            return await _remoteApiStore.GetAccountsNamesByTitanId(titanIds).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Module>> GetAuthorizedModules(string userId)
        {
            // The local modules are the offline answer. Online, they are replaced by the remote
            // list.
            var authorizedModules =
                await _localApiStore.GetAuthorizedModules(userId)
                    .ConfigureAwait(false);

            if (NetworkAvailable)
            {
                authorizedModules =
                    await _remoteApiStore.GetAuthorizedModules(userId)
                        .ConfigureAwait(false);

                if (authorizedModules != null)
                {
                    // Only modules whose Id occurs exactly once are cached; an Id that appears
                    // twice is dropped entirely rather than reduced to one copy. The caller still
                    // gets the full remote list. For example, remote Ids [1, 2, 2] cache only
                    // module 1 but return three items.
                    IEnumerable<Module> onlyUniqModules = authorizedModules.GroupBy(x => x.Id)
                        .Where(x => x.Count() == 1).Select(x => x.First()); // select only uniq
                    await UpdateAuthorizedModules(onlyUniqModules).ConfigureAwait(false);
                }
            }

            return authorizedModules;
        }

        public Task UpdateAuthorizedModules(IEnumerable<Module> authorizedModules)
        {
            return _localApiStore.UpdateAuthorizedModules(authorizedModules);
        }

        public async Task<IEnumerable<RelatedCountry>> GetAllRelatedCountries()
        {
            // A local list that is not empty is returned as is; the remote store is consulted only
            // when it is empty and the network is up.
            var relatedCountries =
                await _localApiStore.GetAllRelatedCountries();

            if (relatedCountries.IsEmpty() && NetworkAvailable)
            {
                relatedCountries =
                    await _remoteApiStore.GetAllRelatedCountries()
                        .ConfigureAwait(false);

                if (relatedCountries != null)
                {
                   // The write-back task is not awaited, so the method can return before the local
                   // store is updated.
                   UpdateAllRelatedCountries(relatedCountries);
                }
            }

            return relatedCountries;
        }

        public Task UpdateAllRelatedCountries(IEnumerable<RelatedCountry> relatedCountries)
        {
            return _localApiStore.UpdateAllRelatedCountries(relatedCountries);
        }

        public Task<TeamHubVersionDto> GetVersionInformation(string devicePlatform, string currentVersion)
        {
            return _remoteApiStore.GetVersionInformation(devicePlatform, currentVersion);
        }

        public async Task<IEnumerable<TelemetryConfigurationItemDto>> GetAnalyticCustomEvents(string userId,
            string locationNumber)
        {
            // Online, the remote configuration is fetched and written over the local copy before
            // it is returned. Offline, the local copy is the answer.
            if (NetworkAvailable)
            {
                var telemetryConfigurations = await _remoteApiStore.GetAnalyticCustomEvents(userId, locationNumber)
                    .ConfigureAwait(false);

                await _localApiStore.UpdateAnalyticCustomEvents(telemetryConfigurations).ConfigureAwait(false);

                return telemetryConfigurations;
            }

            return await _localApiStore.GetAnalyticCustomEvents(userId, locationNumber)
                .ConfigureAwait(false);
        }

        public Task UpdateAnalyticCustomEvents(IEnumerable<TelemetryConfigurationItemDto> configurationItems)
        {
            return _localApiStore.UpdateAnalyticCustomEvents(configurationItems);
        }

        public Manager(IEnumerable<IApiService> apiServices, ISettingsService settingsService,
            IAuthorizationService authorizationService, IToastMessageHelper toastMessageHelper,
            IRestService restService, INavigationStore navigationStore,
            IFormatSourceFactory formatSourceFactory, IDeviceTypeService deviceTypeService,
            IUserActivityTracker userActivityTracker, IDaysScheduleService daysScheduleService, IConfiguration configuration,
            ITranslator translator,
            ITelemetryService telemetryService)
        {
            // Stores are found by the ApiType text each injected service reports. If two services
            // report the same name, the first one wins.
            _remoteApiStore = apiServices.FirstOrDefault(x => x.ApiType.Equals("RemoteApiStore"));
            _localApiStore = apiServices.FirstOrDefault(x => x.ApiType.Equals("LocalApiStore"));
            _settingsService = settingsService;
            _remoteAuthorizationService = authorizationService;
            _toastMessageHelper = toastMessageHelper;
            // The local store is cast to IAuthorizationService. An object that does not implement
            // it makes the constructor throw InvalidCastException.
            _localAuthorizationService = (IAuthorizationService) _localApiStore;
            _restService = restService;
            _navigationStore = navigationStore;
            _formatSourceFactory = formatSourceFactory;
            _deviceTypeService = deviceTypeService;
            _userActivityTracker = userActivityTracker;
            _daysScheduleService = daysScheduleService;
            _configuration = configuration;
            _translator = translator;
            TelemetryService = telemetryService;
        }

        /// <summary>
        /// Manager reports null as its own ApiType; the constructor picks stores by this value.
        /// </summary>
        public string ApiType => null;

        public IReferenceTranslator ReferenceTranslator
        {
            get => _referenceTranslator;
            set
            {
                // Always propagated, without a change check, so both stores share the translator
                // that InitializeAsync creates.
                _referenceTranslator = value;
                _remoteApiStore.ReferenceTranslator = value;
                _localApiStore.ReferenceTranslator = value;
            }
        }

        public bool NetworkAvailable
        {
            // Read from settings under the "ApplicationIsOnline" group, defaulting to false. Until
            // the first connectivity check stores true, every method takes its offline branch.
            get => _settingsService.GetValue(nameof(NetworkAvailable), false, "ApplicationIsOnline");
            set
            {
                _settingsService.AddOrUpdateValue(nameof(NetworkAvailable), value, "ApplicationIsOnline");
                // Each assignment broadcasts "NetworkConnectionEnabled" with the new value, even
                // when the value has not changed.
                MessagingCenter.Send(this, "NetworkConnectionEnabled", value);
            }
        }

        protected ITelemetryService TelemetryService { get; }

        public async Task<bool> CheckIfActiveConnectionExists()
        {
            try
            {
                // Probes the configured API base URL with a three-second timeout and stores the
                // result as the network flag.
                NetworkAvailable = await Connectivity.Instance.IsRemoteReachable(
                        _configuration.GetString("api.base_url"),
                        TimeSpan.FromSeconds(3))
                    .ConfigureAwait(false);

                // Offline schedules a retry. Online immediately replays any queued offline writes.
                if (!NetworkAvailable)
                {
                    await CheckIfConnectionIsBack().ConfigureAwait(false);
                }
                else
                {
                    await StartWithOfflineSynchronization().ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // Don't crash application if exception occurs
            }

            // If the probe throws, the flag keeps its earlier value and that value is returned.
            return NetworkAvailable;
        }

        public async Task CheckIfConnectionIsBack()
        {
            // The timer callback returns false, so Device.StartTimer fires it only once. If the
            // retried check is still offline, it schedules another timer, which gives polling
            // every 30 seconds until the network comes back.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    await CheckIfActiveConnectionExists().ConfigureAwait(false);

                    if (NetworkAvailable)
                    {
                        // CheckIfActiveConnectionExists has already replayed the queue once it
                        // sees the network. This second pass returns at once if every row was
                        // deleted, and otherwise tries the remaining rows again.
                        await StartWithOfflineSynchronization().ConfigureAwait(false);
                    }
                });

                return false;
            });
        }

        public async Task InitializeAsync()
        {
            // Subscribes to connectivity changes so every change triggers a reachability probe.
            Connectivity.Instance.ConnectivityTypeChanged +=
                HandleConnectivityChanged;

            // User is requested
            if (User == null)
            {
                // The same user is stored in CurrentUser and User. The lookup can throw
                // AuthenticationException, and that exception reaches the caller of
                // InitializeAsync.
                CurrentUser = User = await GetCurrentlySignedInUserDetailsAsync().ConfigureAwait(false);

                TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                {
                    {"Message", "STARTUP: Manager InitializeAsync - User data loaded"},
                    {"IsUserNull", (User == null).ToString()}
                });

                // Crash out if retrieving the user failed
                if (User == null)
                {
                    // On failure the user sees a toast and initialisation stops.
                    // ReferenceTranslator stays unset, so the later translation steps in other
                    // methods are skipped.
                    await NotifyUser("Application could not be started, please connect to internet")
                        .ConfigureAwait(false);
                    return;
                }
            }

            // Related countries are loaded before the parallel batch below and are not part of it.
            await TryGetAndCacheAllRelatedCountries().ConfigureAwait(false);

            TelemetryService.TrackDebugInfo(new Dictionary<string, string>
            {
                {"Message", "STARTUP: Manager InitializeAsync - Related Countries loaded"}
            });

            // These loaders run concurrently and each one tracks its own errors, so Task.WhenAll
            // completes even when some of them fail.
            var tasks = new List<Task>();

            tasks.Add(AuthorizeNavigationItems());

            tasks.Add(TryGetAndCacheUserTeam());

            tasks.Add(TryGetAndCacheCentreLocationAndOpeningHours());

            // Static data is reloaded only when online and the stamp is more than seven days old.
            // A stamp on day D reloads from day D + 8 onward, and after LogOut the MinValue stamp
            // always qualifies.
            if ((StaticCacheDate.AddDays(CacheExpirationInDays) < DateTime.Today) && NetworkAvailable)
            {
                tasks.Add(TryGetAndCacheStaticData());
            }

            await Task.WhenAll(tasks);

            // Runs after the batch because HomeCentre is set by the centre loader and Country by
            // the static data loader. If static data was not reloaded in this run, Country may
            // still be null.
            if (User.HomeCentre != null && string.IsNullOrEmpty(User.HomeCentre.CountryName))
            {
                User.HomeCentre.CountryName = User.Country?.Name;
            }

            TelemetryService.TrackDebugInfo(new Dictionary<string, string>
            {
                {"Message", "STARTUP: Manager InitializeAsync - Finished all tasks"}
            });

            // Created last, after the reference values are cached; methods that translate
            // references check for null until this line has run.
            this.ReferenceTranslator = new ReferenceTranslator(this);
        }

        public async Task<bool> AuthorizeNavigationItems()
        {
            // Remembers how many modules the User held before the refresh so the result can report
            // growth.
            var cachedAuthorizedModulesCount = User?.AuthorizedModules?.Count;

            IEnumerable<Module> remoteAuthorizedModules = null;
            try
            {
                remoteAuthorizedModules =
                    await GetAuthorizedModules(User?.EmployeeId).ConfigureAwait(false);

                if (remoteAuthorizedModules != null)
                {
                    // User is dereferenced here without a null check. A missing user raises an
                    // exception, which the catch below tracks.
                    User.AuthorizedModules = remoteAuthorizedModules.ToList();
                    await _navigationStore.AuthorizeNavigationItems(User.AuthorizedModules);
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        {"Message", "STARTUP: Manager AuthorizeNavigationItems - Authorized navigation items"}
                    });
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Authorized Modules could not be loaded", ex));
            }

            // Compares nullable counts, so the result is false whenever either side is null. For
            // example, 5 cached and 7 fetched gives true, 7 and 7 gives false, and no cached list
            // gives false.
            var hasChangesToRemoteModules = remoteAuthorizedModules?.Count() > cachedAuthorizedModulesCount;

            return hasChangesToRemoteModules;
        }

        public Task<UserInfo> GetLocalUser()
        {
            throw new NotSupportedException();
        }

        public Task CreateOrUpdateInitialTables()
        {
            throw new NotSupportedException();
        }

        public async Task<object> PostEmployeeExpenseInquiry(EmployeeExpenseInquiry employeeExpenseInquiry,
            List<FileModel> files)
        {
            return await _remoteApiStore.PostEmployeeExpenseInquiry(employeeExpenseInquiry, files).ConfigureAwait(false);
        }

        private async Task TryGetAndCacheAllRelatedCountries()
        {
            try
            {
                // Always asks the remote store, with no network check or local read first.
                // Failures are tracked and swallowed.
                var relatedCountries = await _remoteApiStore.GetAllRelatedCountries().ConfigureAwait(false);
                if (relatedCountries != null)
                {
                    await _localApiStore.UpdateAllRelatedCountries(relatedCountries);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Related countries could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheStaticData()
        {
            try
            {
                // The employee record supplies the country code, service role and job title copied
                // onto User below.
                var employeeDetails = await GetInternalUser().ConfigureAwait(false);

                var countries = await GetCountries().ConfigureAwait(false);
                // The country is chosen by comparing its Id with the employee address's country
                // ISO code. No match leaves User.Country and CountryId null.
                var userCountry =
                    countries?.FirstOrDefault(country => country?.Id == employeeDetails?.Address?.CountryIsoCode);
                User.CountryId = userCountry?.Id;
                User.Country = userCountry;
                User.ServiceRole = employeeDetails?.ServiceRole;
                User.JobTitle = employeeDetails?.Position;
                await _localAuthorizationService.UpdateUserDetails(User).ConfigureAwait(false);
                TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                {
                    {"Message", "STARTUP: Manager TryGetAndCacheStaticData - loaded user and country details"}
                });
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: User country could not be loaded", ex));
            }

            // Get static reference values for internal users
            var tasks = new List<Task>();

            // Four strings select the private params overload, which refreshes each reference type
            // in parallel.
            tasks.Add(GetReferenceValues("DayStatusType", "AbsenceRequestReason", "AbsenceRequestStatus", "ProductType"));
            tasks.Add(TryGetAndCacheEntitlements());
            tasks.Add(TryGetAndCacheCurrencies());
            tasks.Add(TryGetAndCacheLocations());
            
            // NOTE: Do not remove or modify this if-statement since it will cause uncaught exceptions during signin and when using the hamburger menu.
            if (User?.Country != null)
            {
                tasks.Add(TryGetAndCacheAbsenceReasons());
                tasks.Add(TryGetAndCacheTimeOffSummaryAndPublicHoldays());
            }

            await Task.WhenAll(tasks);
            
            TelemetryService.TrackDebugInfo(new Dictionary<string, string>
            {
                {"Message", "STARTUP: Manager TryGetAndCacheStaticData - loaded entitlements, currencies, locations, and static references"},
                {"Country", User?.Country?.Name ?? string.Empty}
            });

            // Stamped even when some loaders failed, because each loader swallows its own errors;
            // a failed item is not retried until the stamp expires.
            StaticCacheDate = DateTime.Today;
        }

        private Task GetReferenceValues(params string[] productTypes)
        {
            // Starts one refresh per type so they run concurrently. A null array yields an already
            // completed WhenAll.
            var tasks = new List<Task>();
            if (productTypes != null)
            {
                foreach (var productType in productTypes)
                {
                    tasks.Add(TryGetAndCacheReferenceValues(productType));
                }
            }
            
            return Task.WhenAll(tasks);
        }

        private async Task TryGetAndCacheReferenceValues(string productType)
        {
            try
            {
                // Always fetches remotely and overwrites the local values for the type. Errors are
                // tracked with the type name in the message.
                var referenceValues =
                    await _remoteApiStore.GetReferenceValues(productType).ConfigureAwait(false);
                if (referenceValues != null)
                {
                    await _localApiStore.UpdateReferenceValues(productType, referenceValues);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception($"ERROR: {productType} could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheEntitlements()
        {
            try
            {
                // Fetches entitlements for the signed-in employee. Only a non-empty result
                // replaces the local copy, so an empty remote answer keeps the older cached data.
                var allEntitlements = await _remoteApiStore.GetEntitlements(User.EmployeeId).ConfigureAwait(false);
                if (allEntitlements?.Any() == true)
                {
                    await _localApiStore.UpdateEntitlements(allEntitlements).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Entitlements could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheCurrencies()
        {
            try
            {
                // A null result leaves the cached currencies untouched; failures are tracked and
                // swallowed.
                var currencies = await _remoteApiStore.GetCurrencies().ConfigureAwait(false);
                if (currencies != null)
                {
                    await _localApiStore.UpdateCurrencies(currencies).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Currencies could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheLocations()
        {
            try
            {
                // Refreshes all centre locations in the local store; a null result keeps the old
                // ones.
                var locations = await _remoteApiStore.GetCentreLocations().ConfigureAwait(false);
                if (locations != null)
                {
                    await _localApiStore.UpdateAllCentreLocation(locations).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Employee locations could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheTimeOffSummaryAndPublicHoldays()
        {
            try
            {
                // Loads the current year's summary, then the public holidays for the holiday
                // schedule it names. The holidays are skipped when there is no summary.
                var summary =
                    await _remoteApiStore.GetEmployeeTimeOffSummary(DateTime.Today.Year).ConfigureAwait(false);
                if (summary != null)
                {
                    await _localApiStore.UpdateEmployeeTimeOffSummary(summary).ConfigureAwait(false);
                    var holidays = await _remoteApiStore.GetPublicHolidays(summary.HolidaySchedule).ConfigureAwait(false);
                    if (holidays != null)
                    {
                        await _localApiStore.UpdateUserPublicHolidays(holidays).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Employee Time Off could not be loaded.", ex));
            }
        }

        private async Task TryGetAndCacheAbsenceReasons()
        {
            try
            {
                // Overwrites the local absence reasons whenever the remote store returns a list.
                var reasons =
                    await _remoteApiStore.GetAbsenceReasons().ConfigureAwait(false);
                if (reasons != null)
                {
                    await _localApiStore.UpdateAbsenceReasons(reasons).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: Absence reasons could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheUserTeam()
        {
            try
            {
                // The user's team is cached locally; a null result skips both the write and the
                // debug trace.
                var team = await _remoteApiStore.GetUserTeam().ConfigureAwait(false);
                if (team != null)
                {
                    await _localApiStore.UpdateUserTeam(team).ConfigureAwait(false);
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        {"Message", "STARTUP: Manager TryGetAndCacheUserTeam - loaded user team"}
                    });
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: User Team could not be loaded", ex));
            }
        }

        private async Task TryGetAndCacheCentreLocationAndOpeningHours()
        {
            try
            {
                // Both the centre and its opening hours are read for the User's home centre Id,
                // one after the other.
                var centre = await _remoteApiStore.GetCentreLocation(User.HomeCenterId).ConfigureAwait(false);
                var openingHours =
                    await _remoteApiStore.GetCentreLocationOpeningHours(User.HomeCenterId).ConfigureAwait(false);

                if (centre != null)
                {
                    centre.OpeningHours = openingHours?.ToList();
                    User.HomeCentre = centre;
                    // The centre's currency comes from the local store or, online, from the remote
                    // store; it is not cached back.
                    User.HomeCentre.Currency = await GetCurrencyById(User.HomeCentre.CurrencyId).ConfigureAwait(false);
                    var priceFormatingLocation = await GetDecimalPrecisionById(User.HomeCentre.CurrencyId).ConfigureAwait(false);
                    // A missing or non-numeric precision leaves priceFormating at 0. For example,
                    // "2" yields 2 and null yields 0.
                    int.TryParse(priceFormatingLocation?.DecimalPrecision, out int priceFormating);
                    User.HomeCentre.PriceFormating = priceFormating;
                    // The centre is saved after its opening hours and currency fields are set on
                    // it.
                    await _localApiStore.UpdateCentreLocation(centre).ConfigureAwait(false);

                    if (openingHours != null)
                    {
                        await _localApiStore.UpdateCentreLocationOpeningHours(openingHours).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(new Exception("ERROR: User Centre could not be loaded", ex));
            }
        }

        private async Task NotifyUser(string message)
        {
            // Every user-facing message in this class goes through this toast helper.
            await _toastMessageHelper.Toast(null, message).ConfigureAwait(false);
        }

        private async void HandleConnectivityChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            // Runs on each connectivity change. CheckIfActiveConnectionExists catches its own
            // exceptions, so this handler does not rethrow them.
            await CheckIfActiveConnectionExists().ConfigureAwait(false);
        }

        public Task<IEnumerable<EmployeeDayStatus>> GetDayStatusEntries(DateTime? date = null)
        {
            return _remoteApiStore.GetDayStatusEntries(date);
        }

        public async Task<EmployeeDayStatus> GetEmployeeStatus(DateTime? date)
        {
            EmployeeDayStatus status;
            if (!NetworkAvailable)
            {
                // Offline reads the local status. Online reads the remote one and caches it when
                // present.
                status = await _localApiStore.GetEmployeeStatus(date).ConfigureAwait(false);
            }
            else
            {
                status = await _remoteApiStore.GetEmployeeStatus(date).ConfigureAwait(false);
                if (status != null)
                {
                    await _localApiStore.UpdateEmployeeStatus(status).ConfigureAwait(false);
                }
            }

            return status;
        }

        public async Task<EmployeeDayStatus> RegisterEmployeeStatus(EmployeeDayStatus status)
        {
            // Fills the fields the server needs: employee, manager, the status code "1000" and
            // today's UTC date. When only the status description is known and a translator exists,
            // the description is translated into its Id.
            if (status != null)
            {
                status.EmployeeNumber = User.EmployeeId;
                status.ManagerEmployeeNumber = User.ManagerId;
                status.ConfirmationStatusId = "1000";
                status.StatusDate = DateTimeHelper.AsUtc(DateTime.Today);
                if (string.IsNullOrEmpty(status.DayStatusId) && !string.IsNullOrEmpty(status.DayStatus?.Description) &&
                    ReferenceTranslator != null)
                {
                    await ReferenceTranslator.TranslateReferences(status).ConfigureAwait(false);
                }
            }

            // Saved locally first. The local record, not the input, is what gets sent to the
            // remote store.
            var localStore = await _localApiStore.RegisterEmployeeStatus(status).ConfigureAwait(false);

            if (NetworkAvailable)
            {
                var newEmployeeStatus =
                    await _remoteApiStore.RegisterEmployeeStatus(localStore).ConfigureAwait(false);

                // An empty remote Id means the send failed. The local record is queued, the
                // network is re-probed, and the local record is returned.
                if (string.IsNullOrEmpty(newEmployeeStatus?.Id))
                {
                    await AddRequestToOfflineTable(localStore, "RegisterEmployeeStatus",
                        _translator.Translate("NetworkErrorMessage")).ConfigureAwait(false);
                    await CheckIfActiveConnectionExists().ConfigureAwait(false);

                    return localStore;
                }

                // On success the server's status is translated and written locally only when a
                // translator exists; otherwise the local store keeps the pre-send record.
                if (ReferenceTranslator != null)
                {
                    await ReferenceTranslator.TranslateReferences(newEmployeeStatus).ConfigureAwait(false);
                    await _localApiStore.UpdateEmployeeStatus(newEmployeeStatus).ConfigureAwait(false);
                }

                return newEmployeeStatus;
            }

            // Offline queues the original status object rather than the local record.
            await AddRequestToOfflineTable(status, "RegisterEmployeeStatus",
                _translator.Translate("DailyStatusUpdate_OfflineMessage")).ConfigureAwait(false);

            return status;
        }

        public async Task<EmployeeDayStatus> UpdateEmployeeStatus(EmployeeDayStatus status)
        {
            // Translates the description into an Id, as in RegisterEmployeeStatus. Status must not
            // be null, because it is dereferenced here without a check.
            if (string.IsNullOrEmpty(status.DayStatusId) && !string.IsNullOrEmpty(status.DayStatus?.Description) &&
                ReferenceTranslator != null)
            {
                await ReferenceTranslator.TranslateReferences(status).ConfigureAwait(false);
            }

            // The locally stored status for now supplies the Timestamp sent with the update.
            var localStore = await _localApiStore.GetEmployeeStatus(DateTime.Now).ConfigureAwait(false);

            if (localStore != null)
            {
                status.Timestamp = localStore.Timestamp;
            }

            if (NetworkAvailable)
            {
                var response = await _remoteApiStore.UpdateEmployeeStatus(status).ConfigureAwait(false);

                // A failed remote update is queued with the network error message. A success takes
                // the server's new Timestamp so the local copy matches.
                if (string.IsNullOrEmpty(response?.Id))
                {
                    await AddRequestToOfflineTable(status, "UpdateEmployeeStatus",
                        _translator.Translate("NetworkErrorMessage")).ConfigureAwait(false);
                }
                else
                {
                    status.Timestamp = response.Timestamp;
                }

                // The local store is updated whether or not the remote call succeeded.
                await _localApiStore.UpdateEmployeeStatus(status).ConfigureAwait(false);
            }
            else
            {
                await _localApiStore.UpdateEmployeeStatus(status).ConfigureAwait(false);

                // An Id containing "PENDING" is not queued again as an update.
                // DailyStatusSynchronization treats a queued item whose TeamStatusSync contains
                // "PENDING" as a registration.
                if (!status.Id.Contains("PENDING"))
                {
                    await AddRequestToOfflineTable(status, "UpdateEmployeeStatus",
                        _translator.Translate("DailyStatusUpdate_OfflineMessage")).ConfigureAwait(false);
                }
            }

            return status;
        }

        public Task<IEnumerable<EmployeeDayStatus>> GetTeamDayStatusEntries(string managerId, DateTime? date = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Team statuses come from the remote store. Team absences come through
        /// GetTeamAbsenceRequests, which also refreshes the local copy, and a null absence list
        /// becomes empty.
        /// </summary>
        public async Task<IEnumerable<EmployeeStatus>> GetUserTeamStatus(DateTime? date)
        {
            // Fetch data for team employees from API
            var teamStatus = await _remoteApiStore.GetUserTeamStatus(date).ConfigureAwait(false);
            var teamAbsences = await GetTeamAbsenceRequests(date).ConfigureAwait(false) ?? new List<AbsenceRequest>();
            // A null date means today. The date is converted to UTC before it is compared with
            // absence periods.
            var utcDate = DateTimeHelper.AsUtc(date ?? DateTime.Today);

            // Update Employee status, no update for "WORK"
            foreach (var employeeStatus in teamStatus.Where(es => es.Status != "WORK"))
            {
                // Each non-WORK employee is processed in turn with only their own absence
                // requests, matched on EmployeeNumber.
                var employeeAbsenceRequests = teamAbsences.Where(ta =>
                    ta.EmployeeNumber.Equals(employeeStatus.EmployeeNumber));
                // Errors are caught inside ProcessNonWorkStatus and recorded on the employee's
                // DataError, so one bad record does not stop the loop.
                await ProcessNonWorkStatus(utcDate, employeeStatus, employeeAbsenceRequests).ConfigureAwait(false);
            }

            // Replace existing Employee status data
            await _localApiStore.UpdateUserTeamStatus(teamStatus).ConfigureAwait(false);
            return teamStatus;
        }

        public Task UpdateUserTeamStatus(IEnumerable<EmployeeStatus> teamStatus)
        {
            throw new NotSupportedException();
        }

        public async Task<ICalendar> CreateCalendar()
        {
            // Builds the signed-in user's calendar from their home centre and the holiday schedule
            // named by their own entitlements.
            var homeCentreId = User.HomeCenterId;
            var holidayScheduleCode = await GetUserHolidayScheduleCode().ConfigureAwait(false);
            return await CreateCalendar(holidayScheduleCode, homeCentreId).ConfigureAwait(false);
        }

        private static string GetHolidayScheduleCodeFromEntitlements(
            IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            // Prefers the schedule on the "VAC" entitlement and otherwise takes the first
            // entitlement's schedule. A null or empty sequence yields null.
            var entitlement = entitlements?.FirstOrDefault(t => t.Type == "VAC")
                              ?? entitlements?.FirstOrDefault();
            return entitlement?.HolidaySchedule;
        }

        private static AbsenceRequest GetFirstAbsenceRequest(DateTime referenceDate,
            IEnumerable<AbsenceRequest> absenceRequests)
        {
            // Scans one day at a time from the reference date up to and including the same date
            // six months later. The first request that contains a scanned day is returned; if none
            // is found, RecordNotFoundException is thrown.
            for (var date = referenceDate; date <= referenceDate.AddMonths(6); date = date.AddDays(1))
            {
                var absenceRequest = absenceRequests.FirstOrDefault(request => request.ContainsDate(date));
                if (absenceRequest != null)
                {
                    return absenceRequest;
                }
            }

            throw new RecordNotFoundException("Absence Request not found");
        }

        private async Task ProcessNonWorkStatus(DateTime date, EmployeeStatus employeeStatus,
            IEnumerable<AbsenceRequest> employeeAbsenceRequests)
        {
            try
            {
                // The schedule code comes from that employee's entitlements. A missing code marks
                // the record with a data error instead of building a calendar.
                var scheduleCode = await GetHolidayScheduleCode(employeeStatus.EmployeeNumber).ConfigureAwait(false);

                if (string.IsNullOrEmpty(scheduleCode))
                {
                    Telemetry.TrackError(
                        new Exception($"Missing Schedule Code for user {employeeStatus.EmployeeNumber}"));
                    employeeStatus.DataError = "Missing Entitlement/Holiday Schedule";
                }
                else
                {
                    // The calendar uses the employee's own home centre for weekend days, which is
                    // null when their details are missing.
                    var employeeCalendar = await CreateCalendar(scheduleCode,
                        employeeStatus.EmployeeDetails?.HomeCentreId).ConfigureAwait(false);
                    // We need to double check since statuses can be recorded in advance
                    if (employeeCalendar.IsOnLeaveAtCertainDate(date, employeeAbsenceRequests))
                    {
                        // The return date is computed only when the calendar confirms the employee
                        // is on leave on the given date.
                        employeeStatus.ReturnDate =
                            employeeCalendar.CalculateReturnDate(date, employeeAbsenceRequests);
                        // ASPP doesn't register leave for today under certain conditions. Manual override required
                        if (employeeStatus.Status == null || employeeStatus.Status == "Unregistered")
                        {
                            // Looks for the first absence from the date onward. If none is found,
                            // the method throws and the catch records the message on DataError.
                            var request = GetFirstAbsenceRequest(date, employeeAbsenceRequests);
                            // Only a null or "Unregistered" status is overridden. A reason of type
                            // "SCK" gives "SICK", and anything else, including a missing reason,
                            // gives "LEAVE".
                            employeeStatus.Status = request?.Reason?.Type == "SCK" ? "SICK" : "LEAVE";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                employeeStatus.DataError = ex.Message;
                Telemetry.TrackError(ex);
            }
        }

        private async Task<Fenmetor.BribeTec.Client.Helpers.Core.Calendar> CreateCalendar(string holidayScheduleCode, string homeCentreId)
        {
            // Both lists come through the day-schedule cache, so repeated calendars for the same
            // schedule or centre do not refetch.
            var holidays = await GetHolidays(holidayScheduleCode).ConfigureAwait(false);
            var weekendDays = await GetWeekendDays(homeCentreId).ConfigureAwait(false);

            var calendar = new Fenmetor.BribeTec.Client.Helpers.Core.Calendar
            {
                HomeCentreId = homeCentreId,
                HolidayScheduleCode = holidayScheduleCode,
                HolidayDates = holidays.Select(h => h.Date),
                WeekendDays = weekendDays
            };

            return calendar;
        }

        private async Task<IEnumerable<DateTime>> GetHolidays(string holidayScheduleCode)
        {
            // A blank schedule code yields no holidays without touching the cache.
            if (string.IsNullOrWhiteSpace(holidayScheduleCode))
            {
                return Enumerable.Empty<DateTime>();
            }

            // The first request for a code loads the holidays and stores their dates in UTC. Later
            // requests read from the schedule service, even if the load returned nothing.
            if (!_daysScheduleService.HolidaysContainsKey(holidayScheduleCode))
            {
                var holidays = await GetPublicHolidays(holidayScheduleCode).ConfigureAwait(false);
                var holidayDates = holidays?.Select(h => h.Date.ToUniversalTime()) ?? Enumerable.Empty<DateTime>();
                _daysScheduleService.PutHolidays(holidayScheduleCode, holidayDates);
            }

            return _daysScheduleService.GetHolidays(holidayScheduleCode);
        }

        private async Task<IEnumerable<DayOfWeek>> GetWeekendDays(string homeCentreId)
        {
            // Weekend days are cached per centre Id. The first lookup derives them from the
            // centre's opening hours.
            if (!_daysScheduleService.WeekendDaysContainsKey(homeCentreId))
            {
                var weekendDays = await GetWeekendsForUser(homeCentreId).ConfigureAwait(false);
                _daysScheduleService.PutWeekendDays(homeCentreId, weekendDays);
            }

            return _daysScheduleService.GetWeekendDays(homeCentreId);
        }

        private async Task<IEnumerable<DayOfWeek>> GetWeekendsForUser(string centerId)
        {
            // Falls back to the helper's default non-working days when the opening hours give
            // none.
            var openingHours = await GetCentreLocationOpeningHours(centerId).ConfigureAwait(false);
            return WeekendsHelper.GetNonWorkingDaysOrDefault(openingHours);
        }

        private async Task<string> GetHolidayScheduleCode(string userId)
        {
            // Uses the string overload of GetEntitlements, which always calls the remote store for
            // the given employee.
            var entitlements = await GetEntitlements(userId).ConfigureAwait(false);

            if (entitlements == null || !entitlements.Any())
            {
                Telemetry.TrackError(new Exception($"Missing Entitlements for user {userId}"));
                return null;
            }
            
            return GetHolidayScheduleCodeFromEntitlements(entitlements);
        }
        
        private async Task<string> GetUserHolidayScheduleCode()
        {
            // Today's year plus one following year; the previous year is still kept by
            // GetAndCheckUserEntitlements when online.
            var entitlements =
                await GetEntitlements(DateTime.Today, previousYearsCount: 0, nextYearsCount: 1)
                    .ConfigureAwait(false);
            return GetHolidayScheduleCodeFromEntitlements(entitlements);
        }

        /// <summary>
        /// Method will get all efiles for account
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="categoryId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<IEnumerable<EFile>> GetCompanyEfiles(string accountId, int categoryId, Continuation token)
        {
            // Online, the remote page is written to the local store before it is returned.
            // Offline, the local store answers the same query.
            if (NetworkAvailable)
            {
                var efiles = await _remoteApiStore.GetCompanyEfiles(accountId, categoryId, token).ConfigureAwait(false);
                await UpdateCompanyEfiles(efiles).ConfigureAwait(false);
                return efiles;
            }

            return await _localApiStore.GetCompanyEfiles(accountId, categoryId, token).ConfigureAwait(false);
        }

        public Task UpdateCompanyEfiles(IEnumerable<EFile> companyEfiles)
        {
            return _localApiStore.UpdateCompanyEfiles(companyEfiles);
        }

        public Task<EFile> GetEfile(string id)
        {
            return _remoteApiStore.GetEfile(id);
        }

        public async Task<bool> DeleteEfile(string id, string timestamp)
        {
            // The local copy is deleted only after the remote store confirms the deletion.
            var result = await _remoteApiStore.DeleteEfile(id, timestamp).ConfigureAwait(false);
            if (result)
            {
                await _localApiStore.DeleteEfile(id, timestamp).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<bool> SaveEfile(EFileDocument eFileDocument)
        {
            // No network check; the save goes straight to the remote store.
            return await _remoteApiStore.SaveEfile(eFileDocument).ConfigureAwait(false);
        }

        public Task<EfileDownloadToken> GetEfileDownloadLink(string id)
        {
            return _remoteApiStore.GetEfileDownloadLink(id);
        }

        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(DateTime date, int previousYearsCount,
            int nextYearsCount)
        {
            using (var telemetry = Telemetry.CreateTracker("Entitlements", "GetEntitlements"))
            {
                IEnumerable<EmployeeTimeOffSummary> entitlements;
                // Offline, the local store applies all three range arguments. Online,
                // previousYearsCount is not used, because the filter always keeps exactly one
                // previous year.
                if (!NetworkAvailable)
                {
                    entitlements = await _localApiStore
                        .GetEntitlements(date, previousYearsCount, nextYearsCount).ConfigureAwait(false);
                }
                else
                {
                    entitlements = await _remoteApiStore.GetEntitlements(User.EmployeeId)
                        .ConfigureAwait(false);
                    if (entitlements != null)
                    {
                        // The telemetry text lists every raw remote entitlement before filtering.
                        var message = new StringBuilder();
                        foreach (var item in entitlements)
                        {
                            message.Append(" EID: " + item.EmployeeId + " R: " + item.Type + " TD: " + item.TotalDays +
                                           " BD: " + item.BookedDays +
                                           " RD: " + item.RemainingDays + " Y: U: " + item.UnitType);
                        }

                        // Reduced to the current, previous and selected future year before being
                        // cached and returned.
                        entitlements = GetAndCheckUserEntitlements(date, nextYearsCount, entitlements);

                        telemetry.SetStatusAndMessage(true, message.ToString());
                        await _localApiStore.UpdateEntitlements(entitlements).ConfigureAwait(false);
                    }
                    else
                    {
                        // A null remote answer shows a warning toast on the main thread, returns
                        // null and leaves the local cache as it was.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NotifyUser("There is an issue with server response. You may not be seeing the latest data.")
                                .ConfigureAwait(false);
                        });
                    }
                }

                return entitlements;
            }
        }

        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(string employeeId)
        {
            // Remote only, with no caching. The result is filtered against today with one
            // following year.
            var entitlements = await _remoteApiStore.GetEntitlements(employeeId).ConfigureAwait(false);
            return GetAndCheckUserEntitlements(DateTime.Today, nextYearsCount: 1, entitlements);
        }

        public async Task<EmployeeTimeOffSummary> GetEmployeeTimeOffSummary(int year)
        {
            EmployeeTimeOffSummary employeeTimeOffSummary = null;

            if (NetworkAvailable)
            {
                // Online only, and the local summary is overwritten even with a null result.
                // Offline, null is returned without reading the local copy.
                employeeTimeOffSummary =
                    await _remoteApiStore.GetEmployeeTimeOffSummary(year).ConfigureAwait(false);
                await _localApiStore.UpdateEmployeeTimeOffSummary(employeeTimeOffSummary).ConfigureAwait(false);
            }

            return employeeTimeOffSummary;
        }

        public Task<IEnumerable<EmployeeTimeOffSummary>> UpdateEntitlements(
            IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            throw new NotSupportedException();
        }

        public Task<EmployeeTimeOffSummary> UpdateEmployeeTimeOffSummary(EmployeeTimeOffSummary summary)
        {
            throw new NotSupportedException();
        }

        private IEnumerable<EmployeeTimeOffSummary> GetAndCheckUserEntitlements(DateTime date, int nextYearsCount,
            IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            // A null or empty list yields an empty result, never null.
            if (entitlements?.Any() != true)
            {
                return Enumerable.Empty<EmployeeTimeOffSummary>();
            }

            // For each of the three years, only the first entitlement of each Type is kept. For
            // year Y and nextYearsCount 1 the result holds Y, then Y − 1, then Y + 1. With
            // nextYearsCount 2 it holds Y + 2 instead of Y + 1.
            var currentYear = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(entitlements.Where(x => x.Year == date.Year), y => y.Type);

            var lastYear = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(entitlements.Where(x => x.Year == date.Year - 1), y => y.Type);

            var nextYear = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(entitlements.Where(x => x.Year == date.Year + nextYearsCount), y => y.Type);

            return currentYear.Concat(lastYear).Concat(nextYear).ToList();
        }
        
        public Task<bool> SendPaymentManagementEmail(string contactId)
        {
            // The order and booking-price methods below return false or null offline instead of
            // queuing the change.
            return NetworkAvailable ? _remoteApiStore.SendPaymentManagementEmail(contactId) : Task.FromResult(false);
        }

        public async Task<string> CreateOrder(OrderDto orderRequest)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.CreateOrder(orderRequest).ConfigureAwait(false);
            }

            return null;
        }

        public Task<OrderDto> GetOrderById(string orderId)
        {
            return NetworkAvailable
                ? _remoteApiStore.GetOrderById(orderId)
                : Task.FromResult<OrderDto>(null);
        }

        public async Task<string> UpdateOrder(OrderDto orderRequest)
        {
            if (NetworkAvailable)
            {
                return await _remoteApiStore.UpdateOrder(orderRequest).ConfigureAwait(false);
            }

            return null;
        }

        public async Task<byte[]> GetAgreementPreview(string orderId)
        {
            return NetworkAvailable
                ? await _remoteApiStore.GetAgreementPreview(orderId).ConfigureAwait(false)
                : null;
        }

        public async Task<IEnumerable<OrderActivityDto>> GetOrderActivities(string[] bookingIds)
        {
            return NetworkAvailable
                ? await _remoteApiStore.GetOrderActivities(bookingIds).ConfigureAwait(false)
                : null;
        }

        public async Task<IEnumerable<UserGroup>> GetUserGroups(string userId)
        {
            // A null or empty user id returns null before the network is checked.
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            return NetworkAvailable
                ? await _remoteApiStore.GetUserGroups(userId).ConfigureAwait(false)
                : null;
        }

        public Task<bool> UpdateBookingAutoRenewalPrice(string bookingId, decimal amount)
        {
            return NetworkAvailable
                ? _remoteApiStore.UpdateBookingAutoRenewalPrice(bookingId, amount)
                : Task.FromResult(false);
        }

        public Task<bool> SendRenewalPriceEmailRequest(RenewalPriceEmailRequestDto renewalPriceEmailRequest)
        {
            return NetworkAvailable
                ? _remoteApiStore.SendRenewalPriceEmailRequest(renewalPriceEmailRequest)
                : Task.FromResult(false);
        }

        public Task<AgreementPriceResponseDto> CalculateAgreementPrice(
            AgreementPriceRequestDto agreementPriceRequest)
        {
            return NetworkAvailable
                ? _remoteApiStore.CalculateAgreementPrice(agreementPriceRequest)
                : Task.FromResult<AgreementPriceResponseDto>(null);
        }

        public async Task<IEnumerable<Holiday>> GetUserPublicHolidays()
        {
            using (var telemetry = Telemetry.CreateTracker("PublicHolidays", "GetUserPublicHolidays"))
            {
                var holidayScheduleCode = await GetUserHolidayScheduleCode().ConfigureAwait(false);

                // No schedule code means an empty list rather than null.
                if (holidayScheduleCode == null)
                {
                    return new List<Holiday>();
                }
                
                IEnumerable<Holiday> holidays;
                // Holidays are read through the cache-aside GetPublicHolidays for the user's
                // schedule.
                holidays = await GetPublicHolidays(holidayScheduleCode).ConfigureAwait(false);
                var message = new StringBuilder();

                foreach (var item in holidays)
                {
                    // Only Id and Name are filled in the telemetry text; the Type and
                    // EntitlementType labels are left empty.
                    message.Append(" Id: " + item.Id + " Type: " + " Name: " + item.Name + " EntitlementType: " + " ** ");
                }

                telemetry.SetStatusAndMessage(true, message.ToString());

                return holidays;
            }
        }

        public Task UpdateUserPublicHolidays(IEnumerable<Holiday> holidays)
        {
            throw new NotSupportedException();
        }

        public DateTime SamanageStaticCacheDate
        {
            get
            {
                // Its own settings key and group, separate from StaticCacheDate, so it expires
                // independently.
                return _settingsService.GetValue("SamanageStaticCacheDate", DateTime.MinValue,
                    "SamanageStaticCache");
            }
            set { _settingsService.AddOrUpdateValue("SamanageStaticCacheDate", value, "SamanageStaticCache"); }
        }

        public async Task<IEnumerable<ServiceRequest>> SearchServiceRequestsCatalogue(string serviceRequestTypeName,
            string serviceRequestSource)
        {
            // The local lookup ignores both arguments and returns everything cached.
            var catalogues = await _localApiStore.SearchServiceRequestsCatalogue(null, null).ConfigureAwait(false);

            // Refreshes when the cache is empty or more than seven days old. Only the remote call
            // passes the filters on, and its result replaces the local catalogue and resets the
            // stamp to today.
            if (catalogues == null || !catalogues.Any() ||
                SamanageStaticCacheDate.AddDays(SamanageCacheExpirationInDays) < DateTime.Today)
            {
                catalogues = await _remoteApiStore
                    .SearchServiceRequestsCatalogue(serviceRequestTypeName, serviceRequestSource).ConfigureAwait(false);
                await _localApiStore.UpdateServiceRequestsCatalogues(catalogues);
                SamanageStaticCacheDate = DateTime.Today;
            }

            return catalogues;
        }

        public Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id)
        {
            return GetServiceRequestsCatalogueItem(id, null);
        }

        public async Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id, string source)
        {
            // A local item with no external references is treated as incomplete and fetched again
            // remotely. The remote result is not written back.
            var catalogue = await _localApiStore.GetServiceRequestsCatalogueItem(id, source).ConfigureAwait(false);
            if (catalogue?.ExternalReferences == null || !catalogue.ExternalReferences.Any())
            {
                try
                {
                    // An ArgumentException keeps whatever the local lookup returned, which may be
                    // null.
                    catalogue = await _remoteApiStore.GetServiceRequestsCatalogueItem(id, source).ConfigureAwait(false);
                }
                catch (ArgumentException)
                {
                    // Ignore if the catalogue item isn't found
                }
            }

            return catalogue;
        }

        public Task UpdateServiceRequestsCatalogues(IEnumerable<ServiceRequest> catalogues)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Ticket>> SearchServiceRequests(OperationsSearchServiceRequest request)
        {
            return _remoteApiStore.SearchServiceRequests(request);
        }

        public async Task<string> CreateServiceRequest(ServiceRequest serviceRequest)
        {
            // Offline yields null without a remote call.
            return !NetworkAvailable
                ? await Task.FromResult<string>(null).ConfigureAwait(false)
                : await _remoteApiStore.CreateServiceRequest(serviceRequest).ConfigureAwait(false);
        }

        public async Task<bool> CreateCrmServiceRequest(List<object> requestData)
        {
            try
            {
                // Offline or an ArgumentNullException from the remote store both yield false.
                if (!NetworkAvailable)
                {
                    return false;
                }

                return await _remoteApiStore.CreateCrmServiceRequest(requestData).ConfigureAwait(false);
            }
            catch (ArgumentNullException)
            {
                // CRM will use a different url and they will handle offline scenario later
            }

            return false;
        }

        public Task<byte[]> GetServiceRequestAttachment(string relativePathToAttachment)
        {
            return _remoteApiStore.GetServiceRequestAttachment(relativePathToAttachment);
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType,
            DateTime startDate, DateTime endDate)
        {
            return _remoteApiStore.SearchBookings(locationNumber, productType, startDate, endDate);
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber,
            ProductTypeStaticReference productType,
            DateTime startDate, DateTime endDate, BookingStatus[] saleStastuses)
        {
            return _remoteApiStore.SearchBookings(locationNumber, productType, startDate, endDate, saleStastuses);
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate)
        {
            // Zero is passed as the product type id when none is given.
            return SearchBookings(centreNumber, fromDate, toDate, 0);
        }

        public async Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate,
            int productTypeId)
        {
            // Offline returns null, while a failed remote call returns an empty sequence after the
            // error is tracked.
            if (!NetworkAvailable)
            {
                return null;
            }

            try
            {
                return await _remoteApiStore.SearchBookings(centreNumber, fromDate, toDate, productTypeId)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }

            return Enumerable.Empty<BookingDto>();
        }

        public async Task<IEnumerable<BookingDto>> SearchBookings(string accountId, string locationNumber)
        {
            var bookings =
                await _remoteApiStore.SearchBookings(accountId, locationNumber).ConfigureAwait(false);

            // Each booking's references are translated in turn, and only when a translator has
            // been set.
            if (ReferenceTranslator != null)
            {
                foreach (var booking in bookings)
                {
                    await ReferenceTranslator.TranslateReferences(booking).ConfigureAwait(false);
                }
            }

            return bookings;
        }

        public Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId)
        {
            return SearchCustomerBookings(locationNumber, contactId, null);
        }

        public async Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId,
            string accountId)
        {
            // The remote call is awaited, then references are translated as in SearchBookings.
            var bookings =
                await _remoteApiStore.SearchCustomerBookings(locationNumber, contactId, accountId);

            if (ReferenceTranslator != null)
            {
                foreach (var booking in bookings)
                {
                    await ReferenceTranslator.TranslateReferences(booking).ConfigureAwait(false);
                }
            }

            return bookings;
        }

        public async Task<IEnumerable<BookingDto>> GetExtendedShortStayBookings(string locationNumber,
            ProductTypeStaticReference productType)
        {
            // The window runs from three days ago to today, limited to the six listed statuses.
            var startDate = DateTime.Today.AddDays(-3);
            var endDate = DateTime.Today;
            BookingStatus[] saleStastuses =
            {
                BookingStatus.Active,
                BookingStatus.CancelScheduled,
                BookingStatus.IoToActive,
                BookingStatus.Terminated,
                BookingStatus.ReadyForService,
                BookingStatus.ServicePending
            };

            var bookings = await _remoteApiStore
                .SearchBookings(locationNumber, productType, startDate, endDate, saleStastuses).ConfigureAwait(false);

            // Prefetch Invoice Details
            var companyIds = bookings?.Select(a => a.CompanyId).Distinct();
            // Distinct company ids of the returned bookings are resolved to names in one call.
            // Offline that call returns null and the names stay unset.
            if (companyIds != null && companyIds.Any())
            {
                var accountsInfo = await GetAccountsNamesByTitanId(companyIds.ToList()).ConfigureAwait(false);
                if (accountsInfo != null)
                {
                    foreach (var dtoBooking in bookings)
                    {
                        // A company id with no entry gives a default pair, so CompanyName becomes
                        // null rather than throwing.
                        var valuePair =
                            accountsInfo.FirstOrDefault(x => x.Key == dtoBooking.CompanyId);
                        // For an id with no name, the default pair is found and CompanyName is
                        // set to null.
                        dtoBooking.CompanyName = valuePair.Value;
                    }
                }
            }

            return bookings;
        }

        public Task<IEnumerable<BusinessLoungeVisitDto>> GetLoungeVisits(string locationNumber)
        {
            return _remoteApiStore.GetLoungeVisits(locationNumber);
        }

        public Task<bool> BookingCheckIn(string bookingId, BookingCheckinDto booking,
            CancellationToken cancellationToken)
        {
            return _remoteApiStore.BookingCheckIn(bookingId, booking, cancellationToken);
        }

        public Task<string> BookingCheckOut(BookingCheckoutCommand checkoutCommand, CancellationToken cancellationToken)
        {
            return _remoteApiStore.BookingCheckOut(checkoutCommand, cancellationToken);
        }

        public Task<BookingCheckoutAdditionalFeesDto> GetCheckoutAdditionalFees(string bookingId, int endHour,
            int endMinute, IEnumerable<string> telephoneExtensions, CancellationToken cancellationToken)
        {
            return NetworkAvailable
                ? _remoteApiStore.GetCheckoutAdditionalFees(bookingId, endHour, endMinute, telephoneExtensions,
                    cancellationToken)
                : Task.FromResult<BookingCheckoutAdditionalFeesDto>(null);
        }

        public Task<string> BusinessLoungeBookingCheckIn(BookingCheckinDto booking,
            CancellationToken cancellationToken)
        {
            return _remoteApiStore.BusinessLoungeBookingCheckIn(booking, cancellationToken);
        }

        /// <summary>
        /// Check out of Business Lounge Visit
        /// Request not received through server - VisitId is available in POST response
        /// </summary>
        /// <param name="businessLoungeVisit"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<bool> BusinessLoungeCheckOut(BusinessLoungeVisit businessLoungeVisit,
            CancellationToken cancellationToken)
        {
            return _remoteApiStore.BusinessLoungeCheckOut(businessLoungeVisit, cancellationToken);
        }

        public Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate)
        {
            return SearchAllBookings(centreNumber, fromDate, toDate, null);
        }

        public async Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate,
            int[] productTypeId)
        {
            // Same contract as the four-argument SearchBookings: null when offline, empty after a
            // tracked failure.
            if (!NetworkAvailable)
            {
                return null;
            }

            var result = Enumerable.Empty<BookingDto>();

            try
            {
                result = await _remoteApiStore.SearchAllBookings(centreNumber, fromDate, toDate, productTypeId)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }

            return result;
        }

        public async Task<BookingDto> GetBooking(string id)
        {
            if (!NetworkAvailable)
            {
                return null;
            }

            // ReferenceTranslator is used here without a null check, so this method expects
            // InitializeAsync to have completed.
            var booking = await _remoteApiStore.GetBooking(id).ConfigureAwait(false);
            if (booking != null)
            {
                await ReferenceTranslator.TranslateReferences(booking).ConfigureAwait(false);
            }

            return booking;
        }

        public async Task<Invitees> GetBookingInvitation(string bookingReference)
        {
            return await _remoteApiStore.GetBookingInvitation(bookingReference).ConfigureAwait(false);
        }

        public async Task<string> SaveComments(string bookingId, Notes notes, CancellationToken cancellationToken)
        {
            return await _remoteApiStore.SaveComments(bookingId, notes, cancellationToken).ConfigureAwait(false);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId,
            bool isBillingComplete)
        {
            return _remoteApiStore.GetServiceSales(locationNumber, accountId, isBillingComplete);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId,
            bool isBillingComplete, bool? isRecurring)
        {
            return _remoteApiStore.GetServiceSales(locationNumber, accountId, isBillingComplete, isRecurring);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId,
            bool isBillingComplete, bool? isRecurring, string bookingId)
        {
            return _remoteApiStore.GetServiceSales(locationNumber, accountId, isBillingComplete, isRecurring, bookingId);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId,
            bool isBillingComplete, bool? isRecurring, string bookingId, DateTime? startDate, string serviceId)
        {
            return _remoteApiStore.GetServiceSales(locationNumber, accountId, isBillingComplete, isRecurring, bookingId,
                startDate, serviceId);
        }

        public async Task<SaleItemPriceResponse> CalculateItemPrice(SaleItemPrice saleItem)
        {
            return await _remoteApiStore.CalculateItemPrice(saleItem).ConfigureAwait(false);
        }

        public async Task<BookingTermination> PrepareBookingTermination(BookingTerminationDto bookingTermination, CancellationToken token)
        {
            return await _remoteApiStore.PrepareBookingTermination(bookingTermination, token).ConfigureAwait(false);
        }

        public async Task<BookingTermination> AddAttachmentToTermination(string id, BookingTerminationAttachment attachment, CancellationToken token)
        {
            return await _remoteApiStore.AddAttachmentToTermination(id, attachment, token);
        }

        public async Task<bool> ConfirmBookingTermination(BookingTermination termination, CancellationToken token)
        {
            return await _remoteApiStore.ConfirmBookingTermination(termination, token);
        }

        public async Task<BusinessRulesMetadataDto> GetBusinessRule(string locationNumber, string accountId,
            string serviceId, string serviceSaleId, string inventorySaleId = null, string productTypeId = null,
            string inventoryId = null, string ruleType = null, int[] invoiceLineItemIds = null)
        {
            return await _remoteApiStore.GetBusinessRule(locationNumber, accountId, serviceId, serviceSaleId,
                inventorySaleId, productTypeId, inventoryId, ruleType, invoiceLineItemIds).ConfigureAwait(false);
        }

        public async Task<BusinessRulesMetadataDto> GetServiceDiscountBusinessRule(string locationNumber,
            string accountId, string serviceId, DateTime startDate, DateTime endDate, bool isVolumeSales)
        {
            return await _remoteApiStore.GetServiceDiscountBusinessRule(locationNumber, accountId, serviceId, startDate,
                endDate, isVolumeSales).ConfigureAwait(false);
        }

        public Task<SaleItemDto> GetSale(string id)
        {
            return _remoteApiStore.GetSale(id);
        }

        public async Task<string> AddSale(bool recurring, SaleItemDto saleItem, CancellationToken token)
        {
            return await _remoteApiStore.AddSale(recurring, saleItem, token).ConfigureAwait(false);
        }

        public async Task<string> UpdateSale(string saleItemId, SaleItemDto saleItem, CancellationToken token)
        {
            return await _remoteApiStore.UpdateSale(saleItemId, saleItem, token).ConfigureAwait(false);
        }

        public async Task<bool> AddVolumeSales(IEnumerable<SaleItemDto> saleItems, CancellationToken token)
        {
            return await _remoteApiStore.AddVolumeSales(saleItems, token).ConfigureAwait(false);
        }

        public async Task<bool> DeleteSale(int id, CancellationToken token)
        {
            return await _remoteApiStore.DeleteSale(id, token).ConfigureAwait(false);
        }

        public async Task<BusinessLoungePrice> GetBusinessLoungePrice(string locationNumber)
        {
            return await _remoteApiStore.GetBusinessLoungePrice(locationNumber).ConfigureAwait(false);
        }

        public async Task<decimal> GetBookingPrice(string bookingReference)
        {
            return await _remoteApiStore.GetBookingPrice(bookingReference).ConfigureAwait(false);
        }

        public async Task<JobStatus> AddParkingInventory(BookingDto parkingSale, CancellationToken token)
        {
            return await _remoteApiStore.AddParkingInventory(parkingSale, token).ConfigureAwait(false);
        }

        public async Task<IEnumerable<PriceListDto>> GetPriceList(string countryIsoCode, string productTypeId,
            string inventoryId)
        {
            return await _remoteApiStore.GetPriceList(countryIsoCode, productTypeId, inventoryId).ConfigureAwait(false);
        }

        public async Task<PriceBreakdownDto> GetParkingPriceBreakdown(string priceId, DateTime startDate, DateTime endDate,
            decimal unitPrice)
        {
            return await _remoteApiStore.GetParkingPriceBreakdown(priceId, startDate, endDate, unitPrice).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Invoice>> SearchInvoices(string locationNumber, string accountId,
            Continuation token, string searchText = null)
        {
            return await _remoteApiStore.SearchInvoices(locationNumber, accountId, token, searchText).ConfigureAwait(false);
        }

        public Task<IEnumerable<LineItem>> GetLineItems(string invoiceId)
        {
            return _remoteApiStore.GetLineItems(invoiceId);
        }

        public Task SubmitCreditRequests(string invoiceId, IEnumerable<CreditRequest> creditRequests)
        {
            return _remoteApiStore.SubmitCreditRequests(invoiceId, creditRequests);
        }

        public async Task<IEnumerable<Location>> GetCentreLocations()
        {
            // The local list is used when it has any items. Otherwise the remote list is fetched
            // and the write-back is started without being awaited.
            var centreLocations = await _localApiStore.GetCentreLocations().ConfigureAwait(false);

            if (centreLocations == null || !centreLocations.Any())
            {
                centreLocations = await _remoteApiStore.GetCentreLocations().ConfigureAwait(false);
                if (centreLocations != null && centreLocations.Any())
                {
                    _localApiStore.UpdateAllCentreLocation(centreLocations).ConfigureAwait(false);
                }
            }

            return centreLocations;
        }

        public async Task<IEnumerable<Location>> GetCentreLocations(string name)
        {
            return await _remoteApiStore.GetCentreLocations(name).ConfigureAwait(false);
        }

        public async Task<Location> GetCentreLocation(string centreId)
        {
            // A missing local centre is fetched remotely and written back, even when the remote
            // result is null.
            var centreLocation = await _localApiStore.GetCentreLocation(centreId).ConfigureAwait(false);

            if (centreLocation == null)
            {
                centreLocation = await _remoteApiStore.GetCentreLocation(centreId).ConfigureAwait(false);
                await _localApiStore.UpdateCentreLocation(centreLocation).ConfigureAwait(false);
            }

            return centreLocation;
        }

        public Task<Contact> GetContactInfoForLocationById(int locationNumber, string contactId)
        {
            return _remoteApiStore.GetContactInfoForLocationById(locationNumber, contactId);
        }

        public Task<Location> GetCentreLocationExtended(string centreId)
        {
            return _remoteApiStore.GetCentreLocationExtended(centreId);
        }

        public async Task<IEnumerable<int>> GetAssociatedCorpVentureIds(int corpVentureId)
        {
            return await _remoteApiStore.GetAssociatedCorpVentureIds(corpVentureId).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Location>> GetAssociatedOpsCentresByVentureId(int corpVentureId,
            string countryIsoCode)
        {
            // Online reads the remote store; offline asks the local store the same question.
            return NetworkAvailable
                ? await _remoteApiStore.GetAssociatedOpsCentresByVentureId(corpVentureId, countryIsoCode)
                    .ConfigureAwait(false)
                : await _localApiStore.GetAssociatedOpsCentresByVentureId(corpVentureId, countryIsoCode)
                    .ConfigureAwait(false);
        }

        public async Task<IEnumerable<Location>> GetAssociatedOpsCentres(Location centre)
        {
            try
            {
                IEnumerable<Location> result;
                if (NetworkAvailable)
                {
                    // Online, every venture associated with the centre's venture is expanded into
                    // its ops centres for the centre's country, one call per venture.
                    var associatedVentureIds = await GetAssociatedCorpVentureIds(centre.CorpVentureId)
                        .ConfigureAwait(false);
                    var opsCentres = new List<Location>();
                    foreach (var associatedVentureId in associatedVentureIds)
                    {
                        var centres =
                            await GetAssociatedOpsCentresByVentureId(associatedVentureId,
                                centre.Address.CountryIsoCode)
                                .ConfigureAwait(false);
                        opsCentres.AddRange(centres);
                    }

                    // Centres reachable through several ventures are kept once, by Id, with the
                    // first occurrence winning. For example, lists [A, B] and [B, C] merge to [A,
                    // B, C].
                    result = opsCentres.GroupBy(x => x.Id)
                        .Select(grp => grp.First()).ToList();
                }
                else
                {
                    // Offline relies on what SaveCentreWithOpsCentres stored earlier.
                    result = await _localApiStore.GetAssociatedOpsCentres(centre).ConfigureAwait(false);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Helps to debug offline scenario
                TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                {
                    {"Message", "Exception happened in GetAssociatedOpsCentres"},
                    {"NetworkAvailable", NetworkAvailable.ToString()},
                    {"CenterName", centre.Name},
                    {"CenterId", centre.Id},
                    {"CenterCorpVentureId", centre.CorpVentureId.ToString()},
                    {"CenterAddressAvailability", (centre.Address != null).ToString()},
                    {"CenterAddressCountryIsoCode", centre.Address?.CountryIsoCode},
                    {"CenterAddressId", centre.Address?.Id.ToString()},
                });
                // Any failure, for example a null Address or a null list of centres, is logged
                // with the centre's details and ends in the null return below.
                TelemetryService.TrackError(ex);
            }

            return null;
        }

        public Task<IEnumerable<Location>> SearchCentres(string searchTerm, string orderBy,
            IEnumerable<string> countryIsoCodes, Position userPosition, Continuation continuation)
        {
            return _remoteApiStore.SearchCentres(searchTerm, orderBy, countryIsoCodes, userPosition, continuation);
        }

        /// <summary>
        /// When bypassLocations is true, the location numbers are ignored and a plain search runs
        /// with no country filter.
        /// </summary>
        public Task<IEnumerable<Location>> SearchCentersAdvanced(IEnumerable<int> locationNumbers, string searchTerm,
            string orderBy, Position userPosition, Continuation continuation, bool bypassLocations)
        {
            // if bypassing Locations, call search centers instead of advanced search.
            return bypassLocations
                ? _remoteApiStore.SearchCentres(searchTerm, orderBy, null, userPosition, continuation)
                : _remoteApiStore.SearchCentersAdvanced(locationNumbers, searchTerm, orderBy, userPosition,
                    continuation, bypassLocations);
        }

        public Task UpdateAllCentreLocation(IEnumerable<Location> userCentres)
        {
            throw new NotSupportedException();
        }

        public Task UpdateCentreLocation(Location centre)
        {
            throw new NotSupportedException();
        }

        public async Task SaveCentreWithOpsCentres(Location centre)
        {
            // Offline does nothing, so the stored ops-centre list is refreshed only while online.
            if (!NetworkAvailable) return;

            var relatedOpsCentres = await GetAssociatedOpsCentres(centre).ConfigureAwait(false);
            // A null from GetAssociatedOpsCentres stores a null list on the centre.
            centre.OpsCentres = relatedOpsCentres?.ToList();
            await _localApiStore.SaveCentreWithOpsCentres(centre).ConfigureAwait(false);
        }

        public async Task<IEnumerable<LocationOpeningHours>> GetCentreLocationOpeningHours(string centreId)
        {
            // A local list with any items is returned directly. Otherwise the centre and its
            // remote hours are fetched and cached.
            var openingHours =
                await _localApiStore.GetCentreLocationOpeningHours(centreId).ConfigureAwait(false);

            if (openingHours == null || !openingHours.Any())
            {
                // The centre is loaded first, through the cache-aside GetCentreLocation, so every
                // cached opening-hours item can point to it.
                var centerLocation = await GetCentreLocation(centreId).ConfigureAwait(false);

                var remoteOpeningHours =
                    await _remoteApiStore.GetCentreLocationOpeningHours(centreId).ConfigureAwait(false);

                // Removes Duplicates fetch in staging.
                openingHours =
                    remoteOpeningHours?.GroupBy(item => item.Name)
                        .Select(group => group.First());

                // A null remote answer returns null without caching anything.
                if (openingHours == null)
                {
                    return null;
                }

                // The grouping is lazy, so it is evaluated again by this loop and by the
                // write-back. Each pass yields the same first-by-Name items, so the links set here
                // are the ones that get saved.
                foreach (var openingHour in openingHours)
                {
                    openingHour.Location = centerLocation;
                }

                await _localApiStore.UpdateCentreLocationOpeningHours(openingHours).ConfigureAwait(false);
            }

            return openingHours;
        }

        public Task UpdateCentreLocationOpeningHours(IEnumerable<LocationOpeningHours> openingHours)
        {
            throw new NotSupportedException();
        }

        public DateTime StaticCacheDate
        {
            // Stamp of the last static data load, cleared by LogOut and compared in
            // InitializeAsync.
            get { return _settingsService.GetValue("StaticCacheDate", DateTime.MinValue, "StaticCache"); }
            set { _settingsService.AddOrUpdateValue("StaticCacheDate", value, "StaticCache"); }
        }

        public async Task<IEnumerable<Country>> GetCountries()
        {
            // Do not notify or crash here. Cached data is used for login handling
            var countries = await _localApiStore.GetCountries().ConfigureAwait(false);

            if (countries == null || !countries.Any())
            {
                // No network check: offline with an empty cache still calls the remote store, and
                // its result is written back even if null.
                countries = await _remoteApiStore.GetCountries().ConfigureAwait(false);
                await _localApiStore.UpdateAllCountries(countries).ConfigureAwait(false);
            }

            return countries;
        }

        public Task UpdateAllCountries(IEnumerable<Country> countries)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<LanguageDto>> GetLanguages()
        {
            // Do not notify or crash here. Cached data is used for login handling
            var languages = await _localApiStore.GetLanguages().ConfigureAwait(false);

            if (languages == null || !languages.Any())
            {
                languages = await _remoteApiStore.GetLanguages().ConfigureAwait(false);
                await _localApiStore.UpdateLanguages(languages).ConfigureAwait(false);
            }

            return languages;
        }

        public Task UpdateLanguages(IEnumerable<LanguageDto> languages)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<AbsenceTypeSet>> GetAbsenceTypeSets(string country, string type)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            using (var telemetry = Telemetry.CreateTracker("AbsenceReasons", "GetAbsenceReasons"))
            {
                // Cache-aside. The remote answer is written back without a null check, and the
                // loop below then reads it.
                var absenceReasons = await _localApiStore.GetAbsenceReasons().ConfigureAwait(false);

                if (absenceReasons == null || !absenceReasons.Any())
                {
                    absenceReasons = await _remoteApiStore.GetAbsenceReasons().ConfigureAwait(false);
                    await _localApiStore.UpdateAbsenceReasons(absenceReasons).ConfigureAwait(false);
                }

                var message = new StringBuilder();

                foreach (var item in absenceReasons)
                {
                    message.Append(" Id: " + item.ReasonCode + " Type: " + item.Type + " Name: " + item.Name +
                                   " EntitlementType: " + item.EntitlementType + " ** ");
                }

                telemetry.SetStatusAndMessage(true, message.ToString());

                return absenceReasons;
            }
        }

        public Task<IEnumerable<LeaveType>> GetLeaveTypes(string legalEntity)
        {
            throw new NotSupportedException();
        }

        public Task UpdateAbsenceReasons(IEnumerable<AbsenceReason> absenceReasons)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<Holiday>> GetPublicHolidays(string scheduleCode)
        {
            // Cached per schedule code. An empty local result triggers a remote fetch and
            // write-back.
            var holidays = await _localApiStore.GetPublicHolidays(scheduleCode).ConfigureAwait(false);

            if (holidays == null || !holidays.Any())
            {
                holidays = await _remoteApiStore.GetPublicHolidays(scheduleCode).ConfigureAwait(false);
                await _localApiStore.UpdateUserPublicHolidays(holidays).ConfigureAwait(false);
            }

            return holidays;
        }

        public async Task<IEnumerable<PublicKeyValuePair>> GetReferenceValues(string type)
        {
            // Public single-type lookup. An empty local result is refetched remotely and written
            // back.
            var referencesValues = await _localApiStore.GetReferenceValues(type).ConfigureAwait(false);

            if (referencesValues == null || !referencesValues.Any())
            {
                referencesValues = await _remoteApiStore.GetReferenceValues(type).ConfigureAwait(false);
                await _localApiStore.UpdateReferenceValues(type, referencesValues).ConfigureAwait(false);
            }

            return referencesValues;
        }

        public async Task<IEnumerable<MembershipType>> GetMembershipTypes()
        {
            var membershipTypes =
                await _localApiStore.GetMembershipTypes().ConfigureAwait(false);

            // Only a non-null remote list is written back.
            if (membershipTypes == null || !membershipTypes.Any())
            {
                membershipTypes =
                    await _remoteApiStore.GetMembershipTypes()
                        .ConfigureAwait(false);
                if (membershipTypes != null)
                {
                    await _localApiStore.UpdateMembershipTypes(membershipTypes).ConfigureAwait(false);
                }
            }

            return membershipTypes;
        }

        public Task UpdateMembershipTypes(IEnumerable<MembershipType> membershipTypes)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<CountyStateProvinceDto>> GetCountyStateProvinces(string id)
        {
            return await _remoteApiStore.GetCountyStateProvinces(id).ConfigureAwait(false);
        }

        public async Task<IEnumerable<JobRoleDto>> GetJobRoles()
        {
            var jobRoles =
                await _localApiStore.GetJobRoles().ConfigureAwait(false);

            // Same cache-aside shape, with the remote result written back unconditionally.
            if (jobRoles == null || !jobRoles.Any())
            {
                jobRoles = await _remoteApiStore.GetJobRoles().ConfigureAwait(false);
                await _localApiStore.UpdateJobRoles(jobRoles).ConfigureAwait(false);
            }

            return jobRoles;
        }

        public Task UpdateJobRoles(IEnumerable<JobRoleDto> jobRoles)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<BrandStaticReferenceDto>> GetBrands()
        {
            var brands = await _localApiStore.GetBrands().ConfigureAwait(false);

            if (brands == null || !brands.Any())
            {
                // The brands are stored first, then each brand's options are saved through a
                // separate task.
                brands = await _remoteApiStore.GetBrands().ConfigureAwait(false);
                if (brands != null)
                {
                    await _localApiStore.UpdateBrands(brands).ConfigureAwait(false);

                    var tasks = new List<Task>();

                    foreach (var brand in brands)
                    {
                        var lastTask = Task.Factory.StartNew(async () =>
                        {
                            await _localApiStore.UpdateBrandOptions(brand.Options).ConfigureAwait(false);
                        });
                        tasks.Add(lastTask);
                    }

                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
            }

            return brands;
        }

        public Task UpdateBrands(IEnumerable<BrandStaticReferenceDto> brands)
        {
            throw new NotSupportedException();
        }

        public Task UpdateBrandOptions(BrandOptionDto brandOption)
        {
            throw new NotSupportedException();
        }

        public async Task<CorporateVentureStaticReferenceDto> GetCorporateVentureById(string id)
        {
            var corporateVenture = await _localApiStore.GetCorporateVentureById(id).ConfigureAwait(false);
            // Remote fallback only when online. Errors are tracked and leave null, and the remote
            // result is not cached.
            if (corporateVenture == null && NetworkAvailable)
            {
                try
                {
                    corporateVenture =
                        await _remoteApiStore.GetCorporateVentureById(id).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackError(ex,
                        new Dictionary<string, string>
                        {
                            {
                                "Message", "GetCorporateVentureById remote api crashed"
                            }
                        });
                }
            }

            return corporateVenture;
        }

        public async Task UpdateCorporateVentures(IEnumerable<CorporateVentureStaticReferenceDto> corporateVentures)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<CustomerTypeDto>> GetCustomerTypes()
        {
            var customerTypes = await _localApiStore.GetCustomerTypes().ConfigureAwait(false);

            if (customerTypes == null || !customerTypes.Any())
            {
                customerTypes = await _remoteApiStore.GetCustomerTypes().ConfigureAwait(false);
                if (customerTypes != null)
                {
                    //workaround
                    foreach (var customerType in customerTypes)
                    {
                        // Each membership is stamped with the Id of the customer type that
                        // contains it before the whole set is cached.
                        foreach (var membership in customerType.Memberships)
                        {
                            membership.CustomerTypeId = customerType.Id;
                        }
                    }

                    await _localApiStore.UpdateCustomerTypes(customerTypes).ConfigureAwait(false);
                }
            }

            return customerTypes;
        }

        public Task UpdateCustomerTypes(IEnumerable<CustomerTypeDto> customerTypes)
        {
            throw new NotSupportedException();
        }

        public async Task<ElectronicInvoicingDetailsDto> GetElectronicInvoicingDetailsByCountry(string countryId)
        {
            return await _remoteApiStore.GetElectronicInvoicingDetailsByCountry(countryId).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ProductTypeStaticReference>> GetProductTypes()
        {
            var productTypes = await _localApiStore.GetProductTypes().ConfigureAwait(false);

            if (productTypes == null || !productTypes.Any())
            {
                productTypes = await _remoteApiStore.GetProductTypes().ConfigureAwait(false);
                if (productTypes != null)
                {
                    // Neither the product-type write nor the per-type option writes are awaited;
                    // the options are started in parallel with Parallel.ForEach.
                    _localApiStore.UpdateProductTypes(productTypes);
                    Parallel.ForEach(productTypes, productType =>
                    {
                        _localApiStore.UpdateProductTypeOptions(productType.Options);
                    });
                }
            }

            return productTypes;
        }

        public Task UpdateProductTypes(IEnumerable<ProductTypeStaticReference> productTypes)
        {
            throw new NotSupportedException();
        }

        public Task UpdateProductTypeOptions(ProductTypeOption productTypeOption)
        {
            throw new NotSupportedException();
        }

        public Task UpdateReferenceValues(string type, IEnumerable<PublicKeyValuePair> values)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<Currency>> GetCurrencies()
        {
            var currencies = await _localApiStore.GetCurrencies().ConfigureAwait(false);

            // The remote fallback runs only when online; offline an empty cache is returned as is.
            if ((currencies == null || !currencies.Any()) && NetworkAvailable)
            {
                currencies = await _remoteApiStore.GetCurrencies().ConfigureAwait(false);
                await _localApiStore.UpdateCurrencies(currencies).ConfigureAwait(false);
            }

            return currencies;
        }

        public async Task<Currency> GetCurrencyById(string id)
        {
            var currency = await _localApiStore.GetCurrencyById(id).ConfigureAwait(false);
            if (currency == null && NetworkAvailable)
            {
                try
                {
                    currency = await _remoteApiStore.GetCurrencyById(id).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackError(ex,
                        new Dictionary<string, string>
                        {
                            {
                                "Message", "GetCurrencyById remote api crashed"
                            }
                        });
                }

                // We don't save Currency back, because we don't offline support for this now
            }

            return currency;
        }

        public async Task UpdateCurrencies(IEnumerable<Currency> currencies)
        {
            await _localApiStore.UpdateCurrencies(currencies).ConfigureAwait(false);
        }

        public async Task<MembershipRegion> GetMembershipRegionById(string regionId)
        {
            var membershipRegion =
                await _localApiStore.GetMembershipRegionById(regionId).ConfigureAwait(false);

            // Online fallback whose result is written back even if null.
            if (membershipRegion == null && NetworkAvailable)
            {
                membershipRegion =
                    await _remoteApiStore.GetMembershipRegionById(regionId).ConfigureAwait(false);

                await _localApiStore.UpdateMembershipRegion(membershipRegion).ConfigureAwait(false);
            }

            return membershipRegion;
        }

        public async Task<IEnumerable<ServiceCategory>> GetCatalogueCategories(string locationNumber)
        {
            return await _remoteApiStore.GetCatalogueCategories(locationNumber).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ServiceItem>> GetCatalogueServices(string locationNumber,
            bool? isOneOff = null,
            string productTypeId = null)
        {
            return await _remoteApiStore.GetCatalogueServices(locationNumber, isOneOff, productTypeId)
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<ServiceItem>> GetServices(params int[] serviceIds)
        {
            return await _remoteApiStore.GetServices(serviceIds).ConfigureAwait(false);
        }

        public async Task<MembershipType> GetMembershipTypeById(string membershipTypeId)
        {
            // Online only, with no local read.
            return NetworkAvailable
                ? await _remoteApiStore.GetMembershipTypeById(membershipTypeId).ConfigureAwait(false)
                : null;
        }

        public Task UpdateMembershipRegion(MembershipRegion membershipRegion)
        {
            throw new NotSupportedException();
        }

        public Task UpdateMembershipType(MembershipType membershipType)
        {
            throw new NotSupportedException();
        }

        public async Task<CurrencyDecimalPrecision> GetDecimalPrecisionById(string currencyId)
        {
            return await _remoteApiStore.GetDecimalPrecisionById(currencyId).ConfigureAwait(false);
        }

        public async Task<IEnumerable<TerminationReason>> GetTerminationReasons(int productTypeId, bool isFullCancellation,
            bool isCustomer)
        {
            //Offline not requested by client.
            if (!NetworkAvailable)
            {
                return null;
            }

            return await _remoteApiStore.GetTerminationReasons(productTypeId, isFullCancellation, isCustomer)
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<CreditReasonDto>> GetCreditReasons()
        {
            return await _remoteApiStore.GetCreditReasons().ConfigureAwait(false);
        }

        public async Task<OpsRoleDto> GetOpsRoleById(string id)
        {
            // Remote-first when online, with the result written to the local store; offline reads
            // the local copy.
            if (NetworkAvailable)
            {
                var opsRole = await _remoteApiStore.GetOpsRoleById(id).ConfigureAwait(false);
                await _localApiStore.UpdateOpsRole(opsRole).ConfigureAwait(false);

                return opsRole;
            }

            return await _localApiStore.GetOpsRoleById(id).ConfigureAwait(false);
        }

        public async Task UpdateOpsRole(OpsRoleDto opsRole)
        {
            await _localApiStore.UpdateOpsRole(opsRole).ConfigureAwait(false);
        }

        public async Task<IEnumerable<DocumentType>> GetDocumentTypes()
        {
            var documentTypes = await _localApiStore.GetDocumentTypes().ConfigureAwait(false);

            // Also refreshes when any cached document type lacks a Description.
            if ((documentTypes == null || !documentTypes.Any() || documentTypes.Any(x => x.Description == null)) &&
                NetworkAvailable)
            {
                documentTypes = await _remoteApiStore.GetDocumentTypes().ConfigureAwait(false);
                await UpdateDocumentTypes(documentTypes).ConfigureAwait(false);
            }

            return documentTypes;
        }

        public Task UpdateDocumentTypes(IEnumerable<DocumentType> documentTypes)
        {
            return _localApiStore.UpdateDocumentTypes(documentTypes);
        }

        public Task<IEnumerable<OfflineSynchronization>> GetLocalNotSyncedData()
        {
            throw new NotSupportedException();
        }

        public Task SetLocalNotSyncedData(OfflineSynchronization offlineSynchronization)
        {
            throw new NotSupportedException();
        }

        public Task DeleteSyncedRow(OfflineSynchronization offlineSynchronization)
        {
            throw new NotSupportedException();
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private async Task AddRequestToOfflineTable(object request, string action, string message)
        {
            // Builds one queued row per failed or offline write; the action text decides which
            // payload and sync-key fields are filled. An unrecognised action stores an empty row,
            // which StartWithOfflineSynchronization later deletes. Update rows leave
            // TeamStatusSync unset, so they replay as updates.
            var offlineSynchronization = new OfflineSynchronization();

            switch (action)
            {
                case "RegisterEmployeeTimeOff":
                    var absenceRequest = request as AbsenceRequest;
                    offlineSynchronization.BookTimeOffSync = absenceRequest?.Id;
                    offlineSynchronization.AbsenceRequest = absenceRequest;
                    break;
                case "RegisterEmployeeStatus":
                    var registerEmployeeDayStatus = request as EmployeeDayStatus;
                    offlineSynchronization.TeamStatusSync = registerEmployeeDayStatus?.Id;
                    offlineSynchronization.EmployeeDayStatus = registerEmployeeDayStatus;
                    break;
                case "UpdateEmployeeStatus":
                    offlineSynchronization.EmployeeDayStatus = request as EmployeeDayStatus;
                    break;
                case "RegisterEmployeePosition":
                    var employeePosition = request as EmployeePosition;
                    offlineSynchronization.TrackingSync = employeePosition?.Id;
                    offlineSynchronization.EmployeePosition = employeePosition;
                    break;
            }

            // Saved before the toast so the row exists even if notifying the user fails.
            await _localApiStore.SetLocalNotSyncedData(offlineSynchronization).ConfigureAwait(false);

            // To avoid too many tracking alerts
            if (!action.Equals("RegisterEmployeePosition"))
            {
                // Position writes are queued without a toast, because they can happen often.
                await NotifyUser(message).ConfigureAwait(false);
            }
        }

        private async Task StartWithOfflineSynchronization()
        {
            // Returns quietly when nothing is queued, so the success toast appears only after an
            // actual replay pass.
            var notSyncedData = await _localApiStore.GetLocalNotSyncedData().ConfigureAwait(false);

            if (notSyncedData == null || !notSyncedData.Any())
            {
                return;
            }

            foreach (var offlineItem in notSyncedData)
            {
                var success = false;
                try
                {
                    // Rows are dispatched by which payload is present, in this order: day status,
                    // then absence request, then position.
                    if (offlineItem.EmployeeDayStatus != null)
                    {
                        success = await DailyStatusSynchronization(offlineItem).ConfigureAwait(false);
                    }
                    else if (offlineItem.AbsenceRequest != null)
                    {
                        success = await BookTimeOffSynchronization(offlineItem).ConfigureAwait(false);
                    }
                    else if (offlineItem.EmployeePosition != null)
                    {
                        success = await UserPositionSynchronization(offlineItem).ConfigureAwait(false);
                    }
                    else // Remove row that is not existing
                    {
                        // A row with none of the three payloads cannot be replayed and is deleted.
                        await _localApiStore.DeleteSyncedRow(offlineItem).ConfigureAwait(false);
                    }

                    if (success)
                    {
                        // Successful rows are deleted one by one. A row that threw or returned
                        // false stays queued for the next replay.
                        await _localApiStore.DeleteSyncedRow(offlineItem).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Only failures whose message contains this network-error text are shown to
                    // the user; others are swallowed.
                    if (ex.Message.Contains("A network error occured during"))
                    {
                        await NotifyUser(ex.Message).ConfigureAwait(false);
                    }
                }
            }

            // Shown after every pass that found rows, even when some of them failed and remain
            // queued.
            await NotifyUser(_translator.Translate("SuccessfulSyncMessage")).ConfigureAwait(false);
        }

        private async Task<bool> UserPositionSynchronization(OfflineSynchronization offlineItem)
        {
            // Crash here stop the synchronization from start and it will be requested over and over again
            var localPositionId = offlineItem.EmployeePosition.Id;
            // The local Id is captured first so it can be put back on the object before the local
            // position is removed.
            var response = await _remoteApiStore.RegisterEmployeePosition(offlineItem.EmployeePosition)
                .ConfigureAwait(false);

            // An empty remote Id throws, which leaves the row queued.
            if (string.IsNullOrEmpty(response?.Id))
            {
                throw new NetworkException(_translator.Translate("Position_OfflineErrorMessage"));
            }

            if (offlineItem.EmployeePosition != null)
            {
                // Position needs to remove localposition
                offlineItem.EmployeePosition.Id = localPositionId;
            }

            // Removal uses the restored local Id, and success lets the caller delete the sync row.
            await _localApiStore.RemoveEmployeePosition(offlineItem.EmployeePosition).ConfigureAwait(false);
            return true;
        }

        private async Task<bool> BookTimeOffSynchronization(OfflineSynchronization offlineItem)
        {
            using (var telemetry = Telemetry.CreateTracker("BookTimeOff", "BookTimeOffSynchronization"))
            {
                // The queued request is rebuilt from local data first: its Reason is looked up by
                // ReasonId and its Days are reloaded by request Id.
                var absenceRequestId = offlineItem.AbsenceRequest.Id;
                offlineItem.AbsenceRequest.Reason =
                    (await _localApiStore.GetAbsenceReasons()
                        .ConfigureAwait(false)).FirstOrDefault(reason =>
                        reason.ReasonCode.Equals(offlineItem.AbsenceRequest.ReasonId));
                var days = await _localApiStore.GetAbsenceRequestDays(absenceRequestId).ConfigureAwait(false);
                offlineItem.AbsenceRequest.Days = days != null ? new ObservableCollection<AbsenceRequestDay>(days) : null;
                var localMessage = BuildMessageInfo(offlineItem.AbsenceRequest);

                // If any of its days is already booked remotely, the local request is removed and
                // true is returned, so the sync row is deleted without sending a duplicate.
                var requestExists = await CheckIfRequestExists(offlineItem.AbsenceRequest).ConfigureAwait(false);
                if (requestExists)
                {
                    await _localApiStore.RemoveAbsenceRequest(offlineItem.AbsenceRequest).ConfigureAwait(false);
                    return true;
                }

                var response = await _remoteApiStore.RegisterEmployeeTimeOff(offlineItem.AbsenceRequest)
                    .ConfigureAwait(false);

                // Crash here stop the synchronization from start and it will be requested over and over again
                if (string.IsNullOrEmpty(response?.Id)) // Server Error
                {
                    // in this case response is the same as offlineItem was, and is expected by the onCatch
                    throw new NetworkException(_translator.Translate("BookTimeOff_OfflineErrorMessage"));
                }

                // On success the server copy replaces the local record that carries the original
                // local Id.
                var remoteMessage = BuildMessageInfo(response);
                telemetry.SetStatusAndMessage(true, "Offline" + localMessage + remoteMessage);
                await _localApiStore.UpdateAbsenceRequest(response, absenceRequestId).ConfigureAwait(false);

                return true;
            }
        }

        private async Task<bool> DailyStatusSynchronization(OfflineSynchronization offlineItem)
        {
            // A sync key containing "PENDING" marks a status that was never registered, so it is
            // sent as a registration; other rows are sent as updates.
            if (offlineItem.TeamStatusSync?.Contains("PENDING") == true && offlineItem.EmployeeDayStatus != null)
            {
                // Crash here stop the synchronization from start and it will be requested over and over again
                var newEmployeeStatus =
                    await _remoteApiStore.RegisterEmployeeStatus(offlineItem.EmployeeDayStatus)
                        .ConfigureAwait(false);

                // An empty Id throws so the row stays queued; on success the translated server
                // copy is stored locally.
                if (string.IsNullOrEmpty(newEmployeeStatus?.Id))
                {
                    // in this case newEmployeeStatus is the same as offlineItem was, and is expected by the onCatch
                    throw new NetworkException(_translator.Translate("DailyStatus_OfflineErrorMessage"));
                }

                if (ReferenceTranslator != null)
                {
                    await ReferenceTranslator.TranslateReferences(newEmployeeStatus).ConfigureAwait(false);
                }

                await _localApiStore.UpdateEmployeeStatus(newEmployeeStatus).ConfigureAwait(false);
                return true;
            }

            if (offlineItem.EmployeeDayStatus != null)
            {
                // Crash here stop the synchronization from start and it will be requested over and over again
                var response =
                    await _remoteApiStore.UpdateEmployeeStatus(offlineItem.EmployeeDayStatus).ConfigureAwait(false);

                // Same handling for updates: throw on an empty Id, otherwise translate when
                // possible and store the server copy.
                if (string.IsNullOrEmpty(response?.Id)) // Server Error
                {
                    // in this case response is the same as offlineItem was, and is expected by the onCatch
                    throw new NetworkException(_translator.Translate("DailyStatusUpdate_OfflineErrorMessage"));
                }

                if (ReferenceTranslator != null)
                {
                    await ReferenceTranslator.TranslateReferences(response).ConfigureAwait(false);
                }

                await _localApiStore.UpdateEmployeeStatus(response).ConfigureAwait(false);
                return true;
            }

            return false;
        }

        private async Task<bool> CheckIfRequestExists(AbsenceRequest offlineItem)
        {
            // A request with no start date cannot be checked and is reported as not existing.
            if (offlineItem?.StartDate is null
            ) // Indicates missing data from upstream, only used when tracing other problems
            {
                return false;
            }

            // Only requests with loaded Days are checked. The search covers six months on either
            // side of the start date.
            if (offlineItem.Days?.Any() == true) // De-serialized object needs to fetch days manually
            {
                var absenceRequests = await GetEmployeeAbsenceRequests(offlineItem.StartDate.Value.AddMonths(-6),
                    offlineItem.StartDate.Value.AddMonths(6)).ConfigureAwait(false);

                var formatSource = _formatSourceFactory.GetFormatSource<DateTime>();

                // The first day covered by an existing request triggers a toast naming that date
                // and makes the method return true.
                foreach (var item in offlineItem.Days)
                {
                    var absenceRequest = absenceRequests?.FirstOrDefault(x => x.ContainsDate(item.Date));
                    if (absenceRequest == null)
                    {
                        continue;
                    }

                    await NotifyUser(
                            $"{item.Date.ToString(formatSource.GetFormat(), CultureInfo.InvariantCulture)} is already booked. Please select another date and try again.")
                        .ConfigureAwait(false);
                    return true;
                }
            }

            return false;
        }

        public async Task<EmployeePosition> RegisterEmployeePosition(EmployeePosition employeePosition)
        {
            // With no signed-in user the position is neither stored nor queued.
            if (User == null)
            {
                return null;
            }

            employeePosition.EmployeeNumber = User.EmployeeId;

            // Saved locally first. Online, the local record is sent, and on success it is removed
            // because it is no longer needed.
            var localStore = await _localApiStore.RegisterEmployeePosition(employeePosition).ConfigureAwait(false);

            if (NetworkAvailable)
            {
                var localStoreId = localStore?.Id;
                var response =
                    await _remoteApiStore.RegisterEmployeePosition(localStore).ConfigureAwait(false);

                // A failed send queues the original position without a toast, re-probes the
                // network and returns null.
                if (string.IsNullOrEmpty(response?.Id))
                {
                    await AddRequestToOfflineTable(employeePosition, "RegisterEmployeePosition", string.Empty)
                        .ConfigureAwait(false);
                    await CheckIfActiveConnectionExists().ConfigureAwait(false);
                    return null;
                }

                // Position needs to remove localposition
                if (localStore != null)
                {
                    // The local Id captured before the send is put back so the removal targets the
                    // local record.
                    localStore.Id = localStoreId;
                }

                await _localApiStore.RemoveEmployeePosition(localStore).ConfigureAwait(false);

                return employeePosition;
            }

            // Offline queues the position and returns the local record.
            await AddRequestToOfflineTable(employeePosition, "RegisterEmployeePosition", string.Empty)
                .ConfigureAwait(false);

            return localStore;
        }

        public Task RemoveEmployeePosition(EmployeePosition employeePosition)
        {
            throw new NotSupportedException();
        }

        public async Task<EmployeeDetails> GetInternalUser()
        {
            // Always remote, without a network check; CheckUserIsActive and
            // TryGetAndCacheStaticData rely on it.
            var userDetails = await _remoteApiStore.GetInternalUser().ConfigureAwait(false);
            return userDetails;
        }

        public async Task<IEnumerable<EmployeeDetails>> GetUserTeam()
        {
            // Remote read whose result overwrites the local team, even if null.
            var userTeam = await _remoteApiStore.GetUserTeam().ConfigureAwait(false);
            await _localApiStore.UpdateUserTeam(userTeam).ConfigureAwait(false);
            return userTeam;
        }

        public Task UpdateUserTeam(IEnumerable<EmployeeDetails> teamMembers)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<Fenmetor.BribeTec.Common.Data.Service.InternalUser>> GetInternalUsers(
            string emailAddress)
        {
            // Offline returns null.
            return NetworkAvailable
                ? await _remoteApiStore.GetInternalUsers(emailAddress).ConfigureAwait(false)
                : null;
        }

        public async Task<UserInfo> GetUserByEmail(string email)
        {
            return await _remoteApiStore.GetUserByEmail(email).ConfigureAwait(false);
        }

        /// <summary>
        /// Method used to validate phone numbers
        /// </summary>
        /// <param name="phoneValidationRequest">Request object containing all parameters for contacting GTV API</param>
        /// <returns>PhoneValidationResponse; null if any problems occur or information be found</returns>
        public Task<PhoneValidationResponse> ValidatePhoneNumber(PhoneValidationRequest phoneValidationRequest)
        {
            // Offline returns a completed task holding null, which matches the documented
            // null-on-problem result.
            if (NetworkAvailable)
            {
                return _remoteApiStore.ValidatePhoneNumber(phoneValidationRequest);
            }
            else
            {
                return Task.FromResult<PhoneValidationResponse>(null);
            }
        }
    }
}
