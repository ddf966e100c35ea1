/*
 * Wraps the remote HTTP services for day statuses, team statuses, efiles and documents, time-off
 * entitlements, payment emails, orders and user groups. Each call gets a client from _apiFactory
 * using the current AuthToken and a service name, builds a path or Query, and awaits the request,
 * so a changed token applies to the next call. Some methods catch failures, record them on a
 * telemetry tracker and return null or false, while others let exceptions reach the caller.
 * Several interface members throw NotSupportedException on this remote implementation.
 * ReferenceTranslator must be set before GetEmployeeStatus, and User must be set before
 * GetUserTeamStatus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>Remote API service.</summary>
    public partial class RemoteApiService : IApiService
    {
        /// <summary>The companies paging lock.</summary>
        private SemaphoreSlim _companiesPagingLock = new SemaphoreSlim(1);

        /// <summary>Initializes a new instance of the <see cref="RemoteApiService"/> class.</summary>
        /// <param name="apiFactory">The API factory.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="telemetryService">The telemetry service.</param>
        public RemoteApiService(
            IApiFactory apiFactory,
            IConfiguration configuration,
            Fenmetor.BribeTec.Common.Telemetry.ITelemetryService telemetryService)
        {
            // The factory is used by the request methods below to build a client for each named
            // service.
            _apiFactory = apiFactory;
            _configuration = configuration;
            TelemetryService = telemetryService;
        }

        /// <summary>Gets the type of the API.</summary>
        /// <value>The type of the API.</value>
        public string ApiType => RemoteApi;

        /// <summary>Gets the telemetry.</summary>
        /// <value>The telemetry.</value>
        protected Fenmetor.BribeTec.Common.Telemetry.ITelemetryService TelemetryService { get; }

        /// <summary>Gets or sets the reference translator.</summary>
        /// <value>The reference translator.</value>
        public IReferenceTranslator ReferenceTranslator { get; set; }

        /// <summary>Gets or sets the authentication token.</summary>
        /// <value>The authentication token.</value>
        public string AuthToken { get; set; }

        /// <summary>Gets or sets the user.</summary>
        /// <value>The user.</value>
        public UserInfo User { get; set; }

        /// <summary>Gets or sets a value indicating whether [network available].</summary>
        /// <value><c>true</c> if [network available]; otherwise, <c>false</c>.</value>
        public bool NetworkAvailable
        {
            // Both the getter and the setter throw, so callers must not read or assign this
            // property on the remote implementation.
            get => throw new NotSupportedException();

            set { throw new NotSupportedException(); }
        }

        /// <summary>Checks if active connection exists.</summary>
        /// <returns>True if there was an active connection, false otherwise.</returns>
        public Task<bool> CheckIfActiveConnectionExists()
        {
            // These local-only operations are not available here and always throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>Initializes the asynchronous.</summary>
        /// <returns>The async task.</returns>
        public Task InitializeAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>Gets the local user.</summary>
        /// <returns>The local user.</returns>
        public Task<UserInfo> GetLocalUser()
        {
            throw new NotSupportedException();
        }

        /// <summary>Gets a date day status entries.</summary>
        /// <param name="date">The date.</param>
        /// <returns>The day status entries.</returns>
        public async Task<IEnumerable<EmployeeDayStatus>> GetDayStatusEntries(DateTime? date = null)
        {
            // Failures in the try block are attached to this tracker instead of being thrown, and
            // the method then returns null.
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetDayStatusEntries)))
            {
                IEnumerable<EmployeeDayStatus> resultantSet = null;

                try
                {
                    var client = _apiFactory.GetClient(AuthToken, "Attendance");

                    // A missing date falls back to the device's local current day.
                    if (!date.HasValue)
                    {
                        date = DateTime.Today;
                    }

                    // Midnight is built from the date's calendar parts and stamped as UTC without
                    // any time-zone shift, so a local afternoon on day D becomes D at 00:00:00
                    // UTC.
                    var startQuery = new DateTime(date.Value.Year, date.Value.Month, date.Value.Day, 0, 0, 0, DateTimeKind.Utc);
                    // Subtracting one millisecond from the next midnight makes the range
                    // inclusive, running from 00:00:00.000 to 23:59:59.999 of the same day.
                    var endDate = startQuery.AddDays(1).AddMilliseconds(-1);
                    // startQuery already has DateTimeKind.Utc, so ToUniversalTime leaves this
                    // value unchanged.
                    var endQuery = endDate.ToUniversalTime();

                    var query = new Query();
                    // Both bounds are formatted with the invariant culture, so the query text does
                    // not depend on the device locale.
                    query["startDate"] = startQuery.ToString(DateFormat, CultureInfo.InvariantCulture);
                    query["endDate"] = endQuery.ToString(DateFormat, CultureInfo.InvariantCulture);

                    resultantSet = await client.GetListAsync<EmployeeDayStatus>("daily-status/me", query).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    telemetry.SetException(ex);
                }

                // Stays null when the request threw, which lets callers tell a failed fetch apart
                // from a result.
                return resultantSet;
            }
        }

        /// <summary>Gets the status.</summary>
        /// <returns>The employee status.</returns>
        public async Task<EmployeeDayStatus> GetEmployeeStatus(DateTime? date)
        {
            var employeeDayStatuses = await GetDayStatusEntries(date).ConfigureAwait(false);
            // The entry with the newest CreatedDate wins, and the null-conditional operator turns
            // a failed fetch into a null result instead of an exception.
            var employeeDayStatus = employeeDayStatuses?.OrderByDescending(item => item.CreatedDate).FirstOrDefault();
            if (employeeDayStatus == null)
            {
                return null;
            }

            // Unlike the register and update methods, this call is not guarded, so
            // ReferenceTranslator must be assigned before this method is used.
            await ReferenceTranslator.TranslateReferences(employeeDayStatus).ConfigureAwait(false);
            return employeeDayStatus;
        }

        /// <summary>Registers the employee status.</summary>
        /// <returns>The employee status.</returns>
        public async Task<EmployeeDayStatus> RegisterEmployeeStatus(EmployeeDayStatus status)
        {
            // Translation runs only when the status has no DayStatusId but does have a description
            // and a translator is set; in every other case the status is posted as given.
            if (string.IsNullOrEmpty(status.DayStatusId)
                && !string.IsNullOrEmpty(status.DayStatus?.Description)
                && ReferenceTranslator != null)
            {
                await ReferenceTranslator.TranslateReferences(status).ConfigureAwait(false);
            }

            // The identifier is cleared before posting, so a status object reused from an earlier
            // read is sent to the create route without its old id.
            status.Id = null;

            var client = _apiFactory.GetClient(AuthToken, "Attendance");
            return await client.PostAsync("daily-status/me", status).ConfigureAwait(false);
        }

        /// <summary>Updates the employee status.</summary>
        /// <returns>The employee status.</returns>
        public async Task<EmployeeDayStatus> UpdateEmployeeStatus(EmployeeDayStatus status)
        {
            // Returns null without any request when status is null or has a blank Id, because the
            // PUT route needs the id.
            if (string.IsNullOrWhiteSpace(status?.Id))
            {
                return null;
            }

            if (string.IsNullOrEmpty(status.DayStatusId)
                && !string.IsNullOrEmpty(status.DayStatus?.Description)
                && ReferenceTranslator != null)
            {
                await ReferenceTranslator.TranslateReferences(status).ConfigureAwait(false);
            }

            var client = _apiFactory.GetClient(AuthToken, "Attendance");
            return await client.PutAsync("daily-status/me", status.Id, status).ConfigureAwait(false);
        }

        /// <summary>Gets a team day status entries.</summary>
        /// <param name="managerId">The manager identifier.</param>
        /// <param name="date">The date.</param>
        /// <returns>The team day status entries.</returns>
        public Task<IEnumerable<EmployeeDayStatus>> GetTeamDayStatusEntries(string managerId, DateTime? date = null)
        {
            // The task from the client is returned directly, without telemetry or a try block, so
            // request failures reach the caller.
            var client = _apiFactory.GetClient(AuthToken, "Attendance");

            if (!date.HasValue)
            {
                date = DateTime.Today;
            }

            // The day bounds come from Date and AsUtc, and the end is again the last millisecond
            // of the same day.
            var startDate = date.Value.Date.AsUtc();
            var endDate = startDate.AddDays(1).AddMilliseconds(-1).AsUtc();

            var query = new Query();
            // The manager id selects whose team entries the service returns.
            query["internalManagerUserId"] = managerId;
            query["startDate"] = startDate.ToString(DateFormat, CultureInfo.InvariantCulture);
            query["endDate"] = endDate.ToString(DateFormat, CultureInfo.InvariantCulture);

            return client.GetListAsync<EmployeeDayStatus>("daily-status/me/team", query);
        }

        /// <summary>Gets the user team status.</summary>
        /// <returns>The user team status.</returns>
        public async Task<IEnumerable<EmployeeStatus>> GetUserTeamStatus(DateTime? date)
        {
            // The team list and the day's team entries are fetched one after the other, and User
            // must be set because its ManagerId selects the entries.
            var employees = await GetUserTeam().ConfigureAwait(false);
            var dayStatusEntries = await GetTeamDayStatusEntries(User.ManagerId, date).ConfigureAwait(false);

            var result = new List<EmployeeStatus>();
            foreach (var employee in employees)
            {
                // Inactive employees are left out of the result entirely.
                if (!employee.IsActive)
                {
                    continue;
                }

                // Status starts as "Unregistered" and keeps that value when the employee has no
                // matching entry or no translator is set. DateTime is always today, whatever date
                // was requested.
                var employeeStatus = new EmployeeStatus
                {
                    Id = employee.Id,
                    DateTime = DateTime.Today.AsUtc(),
                    EmployeeDetails = employee,
                    EmployeeNumber = employee.Id,
                    Status = "Unregistered",
                    Position = employee.Role,
                };

                // For each employee the entries are sorted newest-first and the first one whose
                // EmployeeNumber equals the employee Id is taken, so only the latest status
                // counts. The sort is repeated for every employee.
                var dayStatus = dayStatusEntries.OrderByDescending(item => item.CreatedDate).FirstOrDefault(entry => entry.EmployeeNumber == employee.Id);
                if (dayStatus != null
                    && ReferenceTranslator != null)
                {
                    await ReferenceTranslator.TranslateReferences(dayStatus).ConfigureAwait(false);
                    // The translated description replaces the default and becomes null when the
                    // entry has no DayStatus.
                    employeeStatus.Status = dayStatus.DayStatus?.Description;
                }

                result.Add(employeeStatus);
            }

            return result;
        }

        /// <summary>Updates the user team status.</summary>
        /// <param name="teamStatus">The team status.</param>
        /// <returns>The async task.</returns>
        public Task UpdateUserTeamStatus(IEnumerable<EmployeeStatus> teamStatus)
        {
            throw new NotSupportedException();
        }

        /// <summary>Creates a calendar.</summary>
        /// <returns>The calendar.</returns>
        public Task<ICalendar> CreateCalendar()
        {
            throw new NotSupportedException();
        }

        /// <summary>Gets an efile by identifier.</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// A Task&lt;EFile&gt; representing the asynchronous operation.
        /// </returns>
        public async Task<EFile> GetEfile(string id)
        {
            // Request failures are not caught here. The tracker only scopes the call.
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetEfile)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Efiles");
                return await client.GetAsync<EFile>($"efiles/{id}").ConfigureAwait(false);
            }
        }

        /// <summary>Deletes an efile by identifier.</summary>
        /// <param name="id">The identifier.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>
        /// A Task&lt;bool&gt; representing the asynchronous operation.
        /// </returns>
        public async Task<bool> DeleteEfile(string id, string timestamp)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(DeleteEfile)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Efiles");
                try
                {
                    // The id and timestamp are interpolated into the route as given, and the
                    // response body is ignored.
                    await client.DeleteAsync<string>($"efiles/{id}?timestamp={timestamp}").ConfigureAwait(false);
                    return true;
                }
                catch (Exception)
                {
                    // Any failure is reported as false, and the exception itself is discarded.
                    return false;
                }
            }
        }

        /// <summary>Updates the company efiles.</summary>
        /// <param name="companyEfiles">The company efiles.</param>
        /// <returns>The async task.</returns>
        public Task UpdateCompanyEfiles(IEnumerable<EFile> companyEfiles)
        {
            throw new NotSupportedException();
        }

        /// <summary>Saves an EFile with the given identifier.</summary>
        /// <param name="eFileDocument">The EFileDocument to post.</param>
        /// <returns>The Task indicating whether the EFile was posted correctly.</returns>
        public async Task<bool> SaveEfile(EFileDocument eFileDocument)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(SaveEfile)))
            {
                var requestData = new List<object>();
                var documentInfo = new Dictionary<string, object>();

                // The description key is only sent when the text is not blank.
                if (!string.IsNullOrWhiteSpace(eFileDocument.Description))
                {
                    documentInfo.Add("description", eFileDocument.Description);
                }

                // The document type is sent as its numeric enum value.
                documentInfo.Add("categoryId", (int)eFileDocument.DocumentType);
                documentInfo.Add("accountId", eFileDocument.CompanyId);
                // CenterId is sent to the service under the key locationNumber.
                documentInfo.Add("locationNumber", eFileDocument.CenterId);

                // Order matters here: the metadata dictionary comes first and the single file
                // second in the payload handed to PostFilesAsync.
                requestData.Add(documentInfo);
                requestData.Add(eFileDocument.EFileDoc.SingleFile);

                var client = _apiFactory.GetClient(AuthToken, "Efiles");

                var result = await client.PostFilesAsync<object>("documents/upload", requestData).ConfigureAwait(false);
                // Success means the service gave back nothing. A null result or one whose text is
                // empty returns true, and any non-empty response returns false.
                return string.IsNullOrEmpty(result?.ToString());
            }
        }

        /// <summary>Gets an efile download token by identifier.</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// A Task&lt;EfileDownloadToken&gt; representing the asynchronous operation.
        /// </returns>
        public async Task<EfileDownloadToken> GetEfileDownloadLink(string id)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetEfileDownloadLink)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Efiles");
                // The download token comes from the documents route, while GetEfile reads from the
                // efiles route.
                return await client.GetAsync<EfileDownloadToken>($"documents/{id}/download-token").ConfigureAwait(false);
            }
        }

        /// <summary>Gets the entitlements.</summary>
        /// <param name="date">The date.</param>
        /// <param name="previousYearsCount">Previous count of the years.</param>
        /// <param name="nextYearsCount">The next count of the years.</param>
        /// <returns>The Time off Summary.</returns>
        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(DateTime date, int previousYearsCount, int nextYearsCount)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetEntitlements)))
            {
                IEnumerable<EmployeeTimeOffSummary> resultantSet = null;

                try
                {
                    var client = _apiFactory.GetClient(AuthToken, "Attendance");

                    var totalAmountFormat = new Query();
                    // The search date is stamped as UTC midnight in the same way as in
                    // GetDayStatusEntries, with the time of day dropped.
                    totalAmountFormat["searchDate"] = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc).ToString(DateFormat, CultureInfo.InvariantCulture);
                    totalAmountFormat["previousRangesAmount"] = previousYearsCount.ToString();
                    totalAmountFormat["futureRangesAmount"] = nextYearsCount.ToString();

                    resultantSet = await client.GetListAsync<EmployeeTimeOffSummary>("absencesentitlement/me", totalAmountFormat).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    telemetry.SetException(ex);
                }

                // Ranges are returned with the newest CreateDate first, and the result is null
                // when the request failed.
                return resultantSet?.OrderByDescending(y => y.CreateDate);
            }
        }

        /// <summary>Gets the employeeid entitlements.</summary>
        /// <returns>The Time off Summary for a specific employee id.</returns>
        public async Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(string employeeId)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetEntitlements)))
            {
                IEnumerable<EmployeeTimeOffSummary> resultantSet = null;
                // A null or empty id marks the tracker as failed and returns null without sending
                // a request.
                if (string.IsNullOrEmpty(employeeId))
                {
                    telemetry.SetStatusAndMessage(false, "Employee Id cannot be empty");
                    return null;
                }

                try
                {
                    var client = _apiFactory.GetClient(AuthToken, "Attendance");

                    var query = new Query();
                    query["internalUserId"] = employeeId;

                    // This route has no /me suffix, so the employee is chosen by the
                    // internalUserId query value instead of by the token.
                    resultantSet = await client.GetListAsync<EmployeeTimeOffSummary>("absencesentitlement", query).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    telemetry.SetException(ex);
                }

                return resultantSet?.OrderByDescending(x => x.CreateDate);
            }
        }

        /// <summary>Gets the employee time off summary.</summary>
        /// <returns>The employee time off summary.</returns>
        public async Task<EmployeeTimeOffSummary> GetEmployeeTimeOffSummary(int year)
        {
            // Zero previous and future ranges ask only for the entitlement ranges covering today's
            // date moved into the requested year.
            var entitlements = await GetEntitlements(DateTime.Today.AddYears(year - DateTime.Today.Year), 0, 0).ConfigureAwait(false);
            // Null means the request failed and empty means there are no ranges. Both produce a
            // null summary.
            if (entitlements == null || !entitlements.Any())
            {
                return null;
            }

            // Booked, remaining and total days are summed over all ranges, so ranges of 10 and 5
            // total days give TotalDays 15. The remaining fields are copied from the first range,
            // which is the one with the newest CreateDate.
            var summary = new EmployeeTimeOffSummary
            {
                BookedDays = entitlements.Sum(item => item.BookedDays),
                EmployeeId = entitlements.First().EmployeeId,
                HolidaySchedule = entitlements.First().HolidaySchedule,
                RemainingDays = entitlements.Sum(item => item.RemainingDays),
                TotalDays = entitlements.Sum(item => item.TotalDays),
                UnitType = entitlements.First().UnitType,
                Type = entitlements.First().Type,
                StartDate = entitlements.First().StartDate,
                EndDate = entitlements.First().EndDate,
                Year = year,
            };

            return summary;
        }

        /// <summary>Updates the employee time off summary.</summary>
        /// <returns>The employee time off summary.</returns>
        public Task<EmployeeTimeOffSummary> UpdateEmployeeTimeOffSummary(EmployeeTimeOffSummary summary)
        {
            throw new NotSupportedException();
        }

        /// <summary>Sends the payment management email.</summary>
        /// <param name="contactId">The contact identifier.</param>
        /// <returns>The boolean value true if the email was successfully sent, false otherwise.</returns>
        public async Task<bool> SendPaymentManagementEmail(string contactId)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(SendPaymentManagementEmail)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Customers");

                // The email request is posted with a null body, and the reply describes a
                // background job.
                var jobStatus = await client.PostAsync<JobStatus>($"contacts/{contactId}/SendPaymentManagementEmail", null).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(jobStatus?.JobId))
                {
                    // The job is read back only once, without polling, so a job that is still
                    // running at that moment makes the method return false.
                    jobStatus = await client.GetAsync<JobStatus>("jobs", jobStatus.JobId).ConfigureAwait(false);
                }

                // Only an exact, case-sensitive "Completed" status counts as success.
                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        /// <summary>
        /// Posts the order, waits for the resulting job to finish and returns that job's
        /// CorrelatedEntityId. The method returns null when the post or the wait yields no job.
        /// </summary>
        public async Task<string> CreateOrder(OrderDto orderRequest)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(CreateOrder)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Orders");

                var jobStatus = await client.PostAsync<OrderDto, JobStatus>("orders", orderRequest).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // The wait uses CancellationToken.None, so the caller cannot cancel it.
                    jobStatus = await WaitForJobToComplete("Orders", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                return jobStatus?.CorrelatedEntityId;
            }
        }

        /// <summary>
        /// The task is returned without being awaited, so the tracker's scope ends as soon as the
        /// request is started.
        /// </summary>
        public Task<OrderDto> GetOrderById(string orderId)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(GetOrderById)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Orders");
                return client.GetAsync<OrderDto>("orders", orderId);
            }
        }

        public async Task<string> UpdateOrder(OrderDto orderRequest)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(UpdateOrder)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Orders");

                // The order's own Id forms the route, and the same job wait as in CreateOrder
                // follows.
                var jobStatus = await client.PutAsync<OrderDto, JobStatus>($"orders/{orderRequest.Id}", orderRequest).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Orders", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                return jobStatus?.CorrelatedEntityId;
            }
        }

        public async Task<byte[]> GetAgreementPreview(string orderId)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(GetAgreementPreview)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Orders");
                // The preview comes back as raw bytes, exactly as the service returns them.
                return await client.GetAsync<byte[]>($"orders/{orderId}/preview").ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<OrderActivityDto>> GetOrderActivities(string[] bookingIds)
        {
            using (TelemetryService.CreateTracker(nameof(RemoteApi), nameof(GetOrderActivities)))
            {
                var client = _apiFactory.GetClient(AuthToken, "Orders");
                var query = new Query();
                // All booking ids are joined with commas into one query value. An empty array
                // sends an empty string, and a null array makes string.Join throw.
                query["bookingIds"] = string.Join(",", bookingIds);

                return await client.GetListAsync<OrderActivityDto>("order-activities", query).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<UserGroup>> GetUserGroups(string userId)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetUserGroups)))
            {
                try
                {
                    var client = _apiFactory.GetClient(AuthToken, "Groups");
                    const string entityEndpoint = "internalGroups/users/";
                    // userId is appended to the route exactly as given.
                    return await client.GetListAsync<UserGroup>(entityEndpoint + userId).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    telemetry.SetException(ex);
                }

                // This line is reached only after an exception, so null signals a failed lookup.
                return null;
            }
        }
    }
}
