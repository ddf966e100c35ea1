namespace Fenmetor.BribeTec.Client.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Fenmetor.BribeTec.Client.Core.Services.Proton;
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
    using Fenmetor.BribeTec.Common.Data.LogTask;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Services.Configuration;
    using Fenmetor.BribeTec.Diagnostics;

    public partial class RemoteApiService : IApiService
    {
        /// <summary>
        /// This format has minute precision and no offset or seconds, so every date sent with it
        /// loses seconds and any time-zone information.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm";
        private const string RemoteApi = "RemoteApiStore";
        private readonly IApiFactory _apiFactory;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// This interval and the timeout below are not read by any method in this file.
        /// </summary>
        private const int JobStatusPollingInterval = 1; // 1 second in between each status poll
        private const int JobStatusPollingTimeout = 60; // 60 attempts then wait for another request

        /// <summary>
        /// Retrieve an existing WorldKeyPin from the Portal; null if a WorldKeyPin has not been generated previously or when an exception
        /// occurs during the request
        /// </summary>
        /// <param name="userId">The email of the user to retrieve the WorldKeyPin for</param>
        /// <param name="locationId">The centre number</param>
        /// <returns>The PinAssignmentDto containing the pin and interaction mode; null if no local pin exists and when an exception occurs</returns>
        public async Task<PinAssignmentDto> GetWorldKeyPin(string userId, string locationId)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetWorldKeyPin)))
            {
                try
                {
                    var protonClient = _apiFactory.GetClient(this.AuthToken, "Admin");
                    // The user id is joined to the staff mail domain to form the email address. It
                    // is placed into the query string as is, without escaping.
                    return await protonClient
                        .GetAsync<PinAssignmentDto>($"WorldKeyPin?email={userId}@staff-mail.example&locationNumber={locationId}")
                        .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    telemetry.SetException(exception);
                    // Any failure, including connectivity or server errors, gives the same null
                    // result as the case where no pin has been generated yet. Callers cannot tell
                    // the two apart.
                    return null;
                }
            }
        }

        /// <summary>
        /// Send a new pin assignment data model to the server and receive a new PinAssignmentDto in return.  Null will be returned
        /// when an exception occurs due to connectivity errors or server exceptions
        /// </summary>
        /// <param name="userId">The email for the user that the WorldKeyPin will be associated with</param>
        /// <param name="locationNumber">The centre number</param>
        /// <returns>The PinAssignmentDto containing the generated pin and interaction mode; null when an exception occurs</returns>
        public async Task<PinAssignmentDto> RequestNewWorldKeyPin(string userId, string locationNumber)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.RequestNewWorldKeyPin)))
            {
                try
                {
                    // The email address is built the same way as in GetWorldKeyPin, so a pin
                    // requested here is found again by that lookup.
                    var pinAssignmentData = new PinAssignmentDto
                    {
                        Email = $"{userId}@staff-mail.example",
                        LocationNumber = locationNumber
                    };

                    var protonClient = _apiFactory.GetClient(AuthToken, "Admin");
                    return await protonClient
                        .PostAsync<PinAssignmentDto>("WorldKeyPin", pinAssignmentData)
                        .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    telemetry.SetException(exception);
                    return null;
                }
            }
        }

        /// <summary>
        /// Get inventories filtered by centre number and expected occupation date, optionally including those that already have bookings
        /// </summary>
        /// <param name="centreNumber">centre number of centre to get details for</param>
        /// <param name="fromDate">from date</param>
        /// <param name="toDate">to date</param>
        /// <param name="productTypeId">Product types id</param>
        /// <param name="includeBooked">Should booked inventories be returned</param>
        /// <returns>Async task with result List</returns>
        public async Task<IEnumerable<InventoryDto>> GetCentreInventories(string centreNumber, DateTime fromDate, DateTime toDate, int productTypeId = -1, bool includeBooked = true)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Inventories");
            var query = new Query
            {
                ["locationNumbers"] = centreNumber,
                ["availableFromDate"] = fromDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["availableToDate"] = toDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["includeBooked"] = includeBooked.ToString()
            };

            // Zero and negative values, including the default of -1, mean no product-type filter
            // at all.
            if (productTypeId > 0)
            {
                query["productTypeId"] = productTypeId.ToString();
            }

            var page = 1;

            // The page size is fixed at 1000. The stop test below depends on this same value, so
            // both must change together.
            var pageDepth = 1000;
            var hasMore = false;
            List<InventoryDto> result = new List<InventoryDto>();
            do
            {
                // The trailing "&" in the path lets the client append the query values after the
                // paging values.
                IEnumerable<InventoryDto> inventories = await protonClient.GetListAsync<InventoryDto>($"inventory/availability?mode=Extended&page={page}&pageDepth={pageDepth}&", query).ConfigureAwait(false);

                if (inventories != null)
                {
                    result.AddRange(inventories);
                }

                // A full page is detected by the running total being a multiple of pageDepth, not
                // by the size of the last page. For example, 1000 items on page 1 ask for page 2;
                // 1000 more give 2000 and ask for page 3; 1999 stops. An empty or null page
                // fails the Any check, so it ends the loop at once.
                if (inventories?.Any() == true && result.Count % pageDepth == 0)
                {
                    page++;
                    hasMore = true;
                }
                else
                {
                    hasMore = false;
                }
            }
            while (hasMore);

            return result;
        }

        /// <summary>
        /// Get inventories filtered by centre number and expected occupation date, including those that are booked/unbooked
        /// </summary>
        /// <param name="centreNumber">Location number</param>
        /// <param name="fromDate">start date of available window</param>
        /// <param name="toDate">end date of available window</param>
        /// <param name="productTypeIds">Product types ids</param>
        /// <returns>Collection of <see cref="InventoryDto"/></returns>
        public async Task<IEnumerable<InventoryDto>> GetAllCentreInventories(string centreNumber, DateTime fromDate, DateTime toDate, int[] productTypeIds = null)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Inventories");
            var query = new Query
            {
                ["locationNumbers"] = centreNumber,
                ["availableFromDate"] = fromDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["availableToDate"] = toDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["includeBooked"] = true.ToString()
            };

            // An empty array still sends an empty productTypeId value. Only null leaves the filter
            // out.
            if (productTypeIds != null)
            {
                // Several product types go to the server as one comma-separated value, for example
                // "7000,8000".
                query["productTypeId"] = string.Join(",", productTypeIds);
            }

            var page = 1;
            var pageDepth = 1000;
            var hasMore = false;

            var result = new List<InventoryDto>();
            do
            {
                // Paging keeps going until the server returns an empty page. A null response is
                // not guarded here, so AddRange and Any on it would throw.
                var partialResult = await protonClient.GetListAsync<InventoryDto>($"inventory?mode=Extended&page={page}&pageDepth={pageDepth}&", query).ConfigureAwait(false);

                result.AddRange(partialResult);

                // The loop only ends on an empty page, so a complete listing always costs one
                // extra request beyond the last page that held data.
                if (partialResult.Any())
                {
                    page++;
                    hasMore = true;
                }
                else
                {
                    hasMore = false;
                }
            }
            while (hasMore);

            return result;
        }

        /// <summary>
        /// Use the inventory services api to retrieve an inventory
        /// </summary>
        /// <param name="inventoryId">inventory to request</param>
        /// <returns>The requested inventory; null when none is returned</returns>
        public async Task<InventoryDto> GetInventory(int inventoryId)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Inventories");

            var query = new Query
            {
                ["inventoryId"] = inventoryId.ToString()
            };

            var result = await protonClient.GetListAsync<InventoryDto>("inventory", query, RequestMode.Info).ConfigureAwait(false);

            // Only the first match is returned. A null or empty list gives null.
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Get parking inventories filtered by centre number and expected occupation date
        /// </summary>
        /// <param name="locationNumber">centre number of centre to get details for</param>
        /// <param name="availableFrom">from date</param>
        /// <param name="availableTo">to date</param>
        /// <param name="pageDepth">number of items returned for each page</param>
        /// <returns>InventoryDto Parking spaces</returns>
        public async Task<InventoryDto> GetParkingInventory(string locationNumber, DateTime availableFrom, DateTime availableTo, int pageDepth)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Inventories");

            var query = new Query
            {
                ["locationNumbers"] = locationNumber,
                ["availableFromDate"] = availableFrom.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["availableToDate"] = availableTo.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["productTypeId"] = 7000.ToString() // 7000 is the product id for parking
            };

            // This is a single request with no paging, so only the first returned item is used no
            // matter what pageDepth is.
            var parkingInventory = await protonClient.GetListAsync<InventoryDto>($"inventory/availability?pageDepth={pageDepth}&", query).ConfigureAwait(false);

            return parkingInventory?.FirstOrDefault();
        }

        /// <summary>
        /// Get absence requests for a specified day
        /// </summary>
        /// <param name="date">Date for which to retrieve absence requests</param>
        /// <returns>List or absence requests</returns>
        public async Task<IEnumerable<AbsenceRequest>> GetAbsenceRequestsForDay(DateTime date)
        {
            var leaveStatuses = await GetAbsencesPerDay(date).ConfigureAwait(false);
            // Null here means the lookup failed, because GetAbsencesPerDay swallows exceptions.
            // Callers get null rather than an empty list.
            if (leaveStatuses == null)
            {
                return null;
            }

            return await leaveStatuses.FromEmployeeAbsences(this.ReferenceTranslator).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the absence requests for the given period (by default the last year)
        /// </summary>
        /// <param name="fromDate">Start of the period</param>
        /// <param name="toDate">End of the period</param>
        /// <returns>List of absence requests; null when the absences could not be retrieved</returns>
        public async Task<List<AbsenceRequest>> GetEmployeeAbsenceRequests(DateTime? fromDate, DateTime? toDate)
        {
            var leaveStatuses = await GetEmployeeAbsences(fromDate, toDate).ConfigureAwait(false);
            if (leaveStatuses == null)
            {
                return null;
            }

            var requests = await leaveStatuses.FromEmployeeAbsences(ReferenceTranslator).ConfigureAwait(false);

            return requests.ToList();
        }

        /// <summary>
        /// Get the user time off for a paginated list
        /// </summary>
        /// <param name="token">Continuation token passed to backend to set the page number</param>
        /// <returns>List of absence request creted from the service side eployee absences</returns>
        public async Task<IEnumerable<AbsenceRequest>> GetEmployeeAbsenceRequests(Continuation token)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetEmployeeAbsenceRequests)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Attendance");
                var viewTimeOff = await protonClient.GetListAsync<EmployeeAbsence>("absences/me", null, null, token).ConfigureAwait(false);

                // An empty page and a null response both give null, not an empty sequence.
                if (viewTimeOff?.Any() == true)
                {
                    // Type sets are fetched only when there is something to convert. They depend
                    // on the current user's country, so User and its Country must be set.
                    var absenceTypeSets = await GetAbsenceTypeSets(User.Country.Id).ConfigureAwait(false);
                    return await viewTimeOff.FromEmployeeAbsences(absenceTypeSets, ReferenceTranslator).ConfigureAwait(false);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets absence request days response from service
        /// </summary>
        /// <param name="absenceRequestId">Absence request id</param>
        /// <returns>List of absence request days</returns>
        public Task<IEnumerable<AbsenceRequestDay>> GetAbsenceRequestDays(string absenceRequestId)
        {
            // This service does not provide per-day absence data, and calling it always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Register a users request for leave with the corporate systems
        /// </summary>
        /// <param name="request">Items to submit</param>
        /// <returns>The save Absence request</returns>
        public async Task<AbsenceRequest> RegisterEmployeeTimeOff(AbsenceRequest request)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.RegisterEmployeeTimeOff)))
            {
                EmployeeAbsence resultantAbsence;
                try
                {
                    // This conversion runs inside the try block, so a conversion failure returns
                    // null in the same way as a failed post.
                    var timeOffRequest = request.ToEmployeeAbsence();
                    await ReferenceTranslator.TranslateReferences(timeOffRequest).ConfigureAwait(false);

                    // For some reason the id of the request is a magic value that must be omitted for this to work properly
                    timeOffRequest.Id = null;

                    var protonClient = _apiFactory.GetClient(AuthToken, "Attendance");
                    resultantAbsence = await protonClient.PostAsync<EmployeeAbsence>("absences", timeOffRequest).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    telemetry.SetException(exception);
                    return null;
                }

                // update the existing request with the corporate id for future update
                if (resultantAbsence != null)
                {
                    // The server-assigned id is copied back so that later updates can target the
                    // stored absence.
                    request.Id = resultantAbsence.Id;
                    request.ReasonId = resultantAbsence.AbsenceReasonId;
                    request.LocalReasonId = AbsenceRequestExtensions.GetLocalReasonId(resultantAbsence.AbsenceTypeId, resultantAbsence.AbsenceReason?.Id);
                }

                // This runs even when the server returned null, so it reads request.Reason on
                // every successful call. A null Reason would throw here, outside the try block.
                request.ReasonMessage = request.Reason.Name;

                return request;
            }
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
            // The window runs from one month before to one month after the given day, converted to
            // UTC. For example, 15 March gives 15 February to 15 April.
            var date = (dateTime ?? DateTime.Today).AsUtc();
            var leaveStatuses = await GetTeamAbsences(date.AddMonths(-1), date.AddMonths(1)).ConfigureAwait(false);
            // The absence list is not checked for null before conversion, unlike the other absence
            // lookups.
            var resultingList = await leaveStatuses.FromEmployeeAbsences(ReferenceTranslator).ConfigureAwait(false);
            return resultingList.ToList();
        }

        public Task UpdateTeamAbsenceRequests(List<AbsenceRequest> userAbsenceRequests)
        {
            throw new NotSupportedException();
        }

        protected async Task<IEnumerable<EmployeeAbsence>> GetEmployeeAbsences(DateTime? startDate = null, DateTime? endDate = null)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetEmployeeAbsences)))
            {
                IEnumerable<EmployeeAbsence> resultantSet = null;
                try
                {
                    var protonClient = _apiFactory.GetClient(AuthToken, "Attendance");

                    // Check whether the dates given and make adjust accordingly
                    if (startDate == null)
                    {
                        // With no start date, the window is the past year ending today, and any
                        // endDate that was passed is ignored.
                        startDate = DateTime.Today.AddYears(-1);
                        endDate = DateTime.Today;
                    }

                    if (endDate == null)
                    {
                        // A start date with no end date gives a one-year window forward from the
                        // start.
                        endDate = startDate.Value.AddYears(1);
                    }

                    var startQuery = startDate.Value.AsUtc();
                    var endQuery = endDate.Value.AsUtc();

                    var query = new Query
                    {
                        ["absenceStartDate"] = startQuery.ToString(DateFormat, CultureInfo.InvariantCulture),
                        ["absenceEndDate"] = endQuery.ToString(DateFormat, CultureInfo.InvariantCulture)
                    };
                    resultantSet = await protonClient.GetListAsync<EmployeeAbsence>("absences/me", query).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    // The exception is recorded and the method returns null instead of throwing.
                    telemetry.SetException(exception);
                }

                return resultantSet;
            }
        }

        protected async Task<IEnumerable<EmployeeAbsence>> GetTeamAbsences(DateTime? startDate = null, DateTime? endDate = null)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Attendance");
            // startDate is required despite its default. Passing null throws when .Value is read.
            DateTime? newStartDate = startDate.Value;
            if (!endDate.HasValue)
                endDate = startDate.Value.AddMonths(1);

            // Both ends are cut to midnight before the UTC conversion, so the time of day on the
            // inputs is dropped.
            var startQuery = newStartDate.Value.Date.AsUtc();
            var endQuery = endDate.Value.Date.AsUtc();

            var query = new Query
            {
                ["absenceStartDate"] = startQuery.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["absenceEndDate"] = endQuery.ToString(DateFormat, CultureInfo.InvariantCulture)
            };

            return await protonClient.GetListAsync<EmployeeAbsence>("absences/me/team", query).ConfigureAwait(false);
        }

        private async Task<IEnumerable<EmployeeAbsence>> GetAbsencesPerDay(DateTime date)
        {
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetAbsencesPerDay)))
            {
                IEnumerable<EmployeeAbsence> resultantSet = null;
                try
                {
                    var protonClient = _apiFactory.GetClient(AuthToken, "Attendance");

                    var absenceRequestDateQuery = date.AsUtc();
                    var query = new Query
                    {
                        ["absenceCurrentDate"] = absenceRequestDateQuery.ToString(DateFormat, CultureInfo.InvariantCulture)
                    };
                    resultantSet = await protonClient.GetListAsync<EmployeeAbsence>("absences/me", query).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    telemetry.SetException(exception);
                }

                return resultantSet;
            }
        }

        /// <summary>
        /// Get the free visits for a specified contact
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <returns>number of available lounge free visits</returns>
        public async Task<FreeVisits> GetBusinessLoungeVisits(string contactId)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetBusinessLoungeVisits)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Products");
                // The contact id is put directly into the path. Note that this route uses
                // "contact" in the singular.
                var result = await protonClient.GetAsync<FreeVisits>($"contact/{contactId}/prepaidvisits", string.Empty).ConfigureAwait(false);

                return result;
            }
        }

        /// <summary>
        /// Get the free visits for a specified contact
        /// </summary>
        /// <param name="contactId">Contact id</param>
        /// <returns>number of available lounge free visits</returns>
        public async Task<BusinessLoungeFreeVisitInfo> GetBusinessLoungeFreeVisitInfo(string contactId)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetBusinessLoungeFreeVisitInfo)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Products");
                var result = await protonClient.GetAsync<BusinessLoungeFreeVisitInfo>($"contacts/{contactId}/loungefreevisits", string.Empty).ConfigureAwait(false);

                return result;
            }
        }

        /// <summary>
        /// These rule lookups differ only in their query. The Submission value tells the rule
        /// engine which form or action the template is for.
        /// </summary>
        public Task<BreTemplateDto> GetAmendAgreementBusinessRules(Agreement agreement, AmendAgreementAction amendAgreementAction)
        {
            var query = new Query
            {
                [BreParameter.ActionId] = agreement.BookingId,
                [BreParameter.InventoryId] = agreement.InventoryId.ToString(),
                [BreParameter.ProductTypeId] = agreement.ProductTypeId.ToString(),
                [BreParameter.AccountId] = agreement.AccountId,
                [BreParameter.LocationNumber] = agreement.LocationNumber.ToString(),
                [BreParameter.SaleId] = agreement.SaleId,
                [BreParameter.Submission] = amendAgreementAction.ToString()
            };

            return this.GetBusinessRules<BreTemplateDto>(query);
        }

        public Task<BreTemplateDto> GetContactBusinessRules(Contact contact, string locationNumber)
        {
            var query = new Query
            {
                [BreParameter.LocationNumber] = locationNumber,
                [BreParameter.AccountId] = contact?.AccountId,
                [BreParameter.Submission] = "CompanyContactsCreateEdit"
            };

            // A missing contact id leaves ContactId out of the query entirely, which is the create
            // case.
            if (!string.IsNullOrEmpty(contact?.Id))
            {
                query[BreParameter.ContactId] = contact.Id;
            }

            return this.GetBusinessRules<BreTemplateDto>(query);
        }

        public Task<BreTemplateDto> GetLogTaskBusinessRules(LogTaskAction logTaskAction, string locationNumber, string accountId)
        {
            var query = new Query
            {
                [BreParameter.LocationNumber] = locationNumber,
                [BreParameter.AccountId] = accountId,
                [BreParameter.Submission] = logTaskAction.ToString()
            };

            return this.GetBusinessRules<BreTemplateDto>(query);
        }

        public Task<BreTemplateDto> GetCompanyBusinessRules(string locationNumber, string accountId)
        {
            var query = new Query
            {
                [BreParameter.LocationNumber] = locationNumber,
            };

            // AccountId is sent only for an existing company. Without it the request is for the
            // create form.
            if (!string.IsNullOrEmpty(accountId))
            {
                query[BreParameter.AccountId] = accountId;
            }

            query[BreParameter.Submission] = "CompanyCreateEdit";

            return this.GetBusinessRules<BreTemplateDto>(query);
        }

        /// <summary>
        /// Gets account details
        /// </summary>
        /// <param name="id">Account id</param>
        /// <returns>Return account details</returns>
        public async Task<AccountDto> GetAccountExtended(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                // An empty string is rejected here too, which is why ArgumentNullException is
                // thrown for both null and empty.
                throw new ArgumentNullException(nameof(id), @"id must have a value");
            }

            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(this.GetAccountExtended)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                var account = await protonClient.GetAsync<AccountDto>("accounts", id).ConfigureAwait(false);
                if (account == null)
                {
                    // A null account is recorded as a failed status but still returned, not
                    // thrown.
                    telemetry.SetStatusAndMessage(false, "Service did not return valid value");
                }

                return account;
            }
        }

        /// <summary>
        /// Updates the account details for the existing account
        /// </summary>
        /// <param name="account">The account containing the information to save</param>
        /// <returns>The account that was saved.</returns>
        public async Task<AccountDto> UpdateAccount(AccountDto account)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            // The id appears both in the route and as the key argument, so account must be
            // non-null and have an Id.
            var result = await protonClient.PutAsync<AccountDto>($"accounts/{account.Id}", account.Id, account).ConfigureAwait(false);
            return result;
        }
    }
}
