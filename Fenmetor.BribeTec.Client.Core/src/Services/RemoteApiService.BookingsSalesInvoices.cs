/*
 * Implements the booking, lounge, sales, pricing, termination, invoice and service-request members
 * of IApiService over remote APIs. Each method gets a client for a named API ("Bookings", "Sales",
 * "Products", "Pricing", "Invoices", "Operations" and others) from _apiFactory with the current
 * AuthToken, and wraps the call in a telemetry tracker. Reads return the response directly, and
 * dates go out as DateFormat in the invariant culture. Writes return a JobStatus whose JobId
 * WaitForJobToComplete polls until a final status. The method then turns "Completed" into its
 * result: a bool, the correlated entity id, the status string, the job itself, or an exception.
 * The composite methods build on other members of the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// The IApiService members that had no remote part: bookings, lounge, sales, pricing,
    /// terminations, invoices, service requests, and the job-status polling they share.
    /// </summary>
    public partial class RemoteApiService : IApiService
    {
        #region Jobs

        /// <summary>
        /// Polls jobs/{jobId} on the given API every JobStatusPollingInterval seconds, at most
        /// JobStatusPollingTimeout times, until the job reaches a final status. Returns that last
        /// status, or null when the job does not finish in time or the token is cancelled.
        /// </summary>
        private async Task<JobStatus<T>> WaitForJobToComplete<T>(string apiName, string jobId, CancellationToken cancellationToken)
        {
            // An empty job id leaves nothing to poll, so null comes back without a request, and
            // callers read it as not completed.
            if (string.IsNullOrEmpty(jobId))
            {
                return null;
            }

            // The using scope covers the whole polling loop, including each early return from
            // inside it.
            using (TelemetryService.CreateTracker("RemoteApi", "WaitForJobToComplete"))
            {
                // A single client serves every attempt of this wait.
                var client = _apiFactory.GetClient(AuthToken, apiName);
                // The cancellation check comes before each request, so a token cancelled
                // beforehand makes no request at all. The longest wait is about
                // JobStatusPollingTimeout attempts times JobStatusPollingInterval seconds, plus
                // request time: with 30 and 2 it would be 30 requests over roughly 60 seconds.
                for (var attempt = 0; attempt < JobStatusPollingTimeout && !cancellationToken.IsCancellationRequested; attempt++)
                {
                    // A null response has no status, so IsFinalJobStatus is false and polling goes
                    // on instead of failing.
                    var jobStatus = await client.GetAsync<JobStatus<T>>("jobs", jobId).ConfigureAwait(false);
                    // Failed and Cancelled jobs are returned too. Every caller decides success by
                    // comparing the status with "Completed".
                    if (IsFinalJobStatus(jobStatus?.Status))
                    {
                        return jobStatus;
                    }

                    try
                    {
                        // The delay observes the token, so cancelling ends the wait at once. The
                        // delay also follows the last attempt, so a job that never finishes costs
                        // one extra interval before null is returned.
                        await Task.Delay(TimeSpan.FromSeconds(JobStatusPollingInterval), cancellationToken).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                        // Task.Delay with a cancelled token throws TaskCanceledException. It
                        // becomes the same null as running out of attempts, so callers cannot tell
                        // cancellation from timeout.
                        return null;
                    }
                }

                // Reached when all attempts are used, or when the token was cancelled just after a
                // delay ended and the loop check stopped it.
                return null;
            }
        }

        private async Task<JobStatus> WaitForJobToComplete(string apiName, string jobId, CancellationToken cancellationToken)
        {
            // Polls with object as the result type and hands back the JobStatus<object>, which the
            // return type JobStatus accepts.
            return await WaitForJobToComplete<object>(apiName, jobId, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Completed is the only success; Failed and Cancelled also end the wait. Any other status,
        /// or none, means the job is still running.
        /// </summary>
        private static bool IsFinalJobStatus(string status)
        {
            // The comparison ignores case, so "completed" or "FAILED" also end the wait; a null
            // status matches none of the three.
            return string.Equals(status, "Completed", StringComparison.OrdinalIgnoreCase)
                   || string.Equals(status, "Failed", StringComparison.OrdinalIgnoreCase)
                   || string.Equals(status, "Cancelled", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Local only

        /// <summary>
        /// Each member of this region throws NotSupportedException when called on this service, so
        /// a caller holding RemoteApiService must not invoke them.
        /// </summary>
        public Task CreateOrUpdateInitialTables()
        {
            throw new NotSupportedException();
        }

        public Task<bool> AuthorizeNavigationItems()
        {
            throw new NotSupportedException();
        }

        public Task SaveCentreWithOpsCentres(Location centre)
        {
            throw new NotSupportedException();
        }

        public Task UpdateUserPublicHolidays(IEnumerable<Holiday> holidays)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<EmployeeTimeOffSummary>> UpdateEntitlements(IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            throw new NotSupportedException();
        }

        public Task UpdateServiceRequestsCatalogues(IEnumerable<ServiceRequest> catalogues)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Composites

        /// <summary>
        /// The holiday schedule comes from this year's and next year's entitlements, preferring the
        /// vacation entitlement. No schedule gives an empty list.
        /// </summary>
        public async Task<IEnumerable<Holiday>> GetUserPublicHolidays()
        {
            // A null entitlement list flows through the null-conditional chain below and ends in
            // the empty list, with no holiday request made.
            var entitlements = await GetEntitlements(DateTime.Today, 0, 1).ConfigureAwait(false);
            // For [SICK, VAC] the VAC entitlement is used; for [SICK, OTHER] the first one, SICK;
            // an empty or null list gives null.
            var entitlement = entitlements?.FirstOrDefault(t => t.Type == "VAC") ?? entitlements?.FirstOrDefault();
            // A missing or blank schedule name means there is nothing to look up, so no
            // public-holiday request is sent.
            if (string.IsNullOrWhiteSpace(entitlement?.HolidaySchedule))
            {
                return new List<Holiday>();
            }

            return await GetPublicHolidays(entitlement.HolidaySchedule).ConfigureAwait(false);
        }

        /// <summary>
        /// The ops centres of every venture associated with the centre's venture, in the centre's
        /// country, once each.
        /// </summary>
        public async Task<IEnumerable<Location>> GetAssociatedOpsCentres(Location centre)
        {
            // A null list of venture ids is treated as empty below, which yields an empty result.
            var ventureIds = await GetAssociatedCorpVentureIds(centre.CorpVentureId).ConfigureAwait(false);
            var opsCentres = new List<Location>();
            foreach (var ventureId in ventureIds ?? Enumerable.Empty<int>())
            {
                // Ventures are queried one after another, each awaited. A centre without an
                // address passes a null country code.
                var centres = await GetAssociatedOpsCentresByVentureId(ventureId, centre.Address?.CountryIsoCode).ConfigureAwait(false);
                // A venture that returns null adds nothing rather than stopping the loop.
                opsCentres.AddRange(centres ?? Enumerable.Empty<Location>());
            }

            // Duplicates by Id keep their first occurrence in venture order: centre 7 returned for
            // ventures 1 and 2 appears once, as returned for venture 1.
            return opsCentres.GroupBy(x => x.Id).Select(grp => grp.First()).ToList();
        }

        /// <summary>
        /// Short-stay bookings of the last three days, up to today, in the statuses that can still
        /// be billed.
        /// </summary>
        public Task<IEnumerable<BookingDto>> GetExtendedShortStayBookings(string locationNumber, ProductTypeStaticReference productType)
        {
            // Only these statuses are sent as the saleStatuses filter, so bookings in any other
            // status are not asked for.
            BookingStatus[] saleStatuses =
            {
                BookingStatus.Active,
                BookingStatus.CancelScheduled,
                BookingStatus.IoToActive,
                BookingStatus.Terminated,
                BookingStatus.ReadyForService,
                BookingStatus.ServicePending
            };

            // On the 10th of a month the range is the 7th to the 10th, with both ends taken from
            // DateTime.Today.
            return SearchBookings(locationNumber, productType, DateTime.Today.AddDays(-3), DateTime.Today, saleStatuses);
        }

        #endregion

        #region Bookings

        public Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate)
        {
            // Passing null for the statuses makes the wider overload leave the saleStatuses
            // parameter out of the query.
            return SearchBookings(locationNumber, productType, startDate, endDate, null);
        }

        public async Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate, BookingStatus[] saleStastuses)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchBookings"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // productType may be null; its id then goes into the query as null.
                var query = new Query
                {
                    ["locationNumbers"] = locationNumber,
                    ["productTypeIds"] = productType?.Id,
                    ["startDate"] = startDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                    ["endDate"] = endDate.ToString(DateFormat, CultureInfo.InvariantCulture)
                };

                if (saleStastuses != null)
                {
                    // Statuses go as their numeric codes, for example "12010,12020".
                    query["saleStatuses"] = string.Join(",", saleStastuses.Select(status => ((int)status).ToString(CultureInfo.InvariantCulture)));
                }

                // Reads in extended mode, as every bookings read in this region does.
                return await client.GetListAsync<BookingDto>("bookings", query, RequestMode.Extended).ConfigureAwait(false);
            }
        }

        public Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate)
        {
            // Delegates with product type 0, which the wider overload reads as no product-type
            // filter.
            return SearchBookings(centreNumber, fromDate, toDate, 0);
        }

        /// <summary>
        /// Zero and negative product types mean no product-type filter.
        /// </summary>
        public async Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate, int productTypeId)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchBookings"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                var query = new Query
                {
                    ["locationNumbers"] = centreNumber,
                    ["startDate"] = fromDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                    ["endDate"] = toDate.ToString(DateFormat, CultureInfo.InvariantCulture)
                };

                // An id of 5 adds productTypeIds=5; 0 or -1 leaves the key out, so every product
                // type is returned.
                if (productTypeId > 0)
                {
                    query["productTypeIds"] = productTypeId.ToString(CultureInfo.InvariantCulture);
                }

                return await client.GetListAsync<BookingDto>("bookings", query, RequestMode.Extended).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<BookingDto>> SearchBookings(string accountId, string locationNumber)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchBookings"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // Bookings of one account at one location, with no date range.
                var query = new Query
                {
                    ["accountId"] = accountId,
                    ["locationNumbers"] = locationNumber
                };

                return await client.GetListAsync<BookingDto>("bookings", query, RequestMode.Extended).ConfigureAwait(false);
            }
        }

        public Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId)
        {
            // Delegates with a null account id, so the search is by location and contact only.
            return SearchCustomerBookings(locationNumber, contactId, null);
        }

        public async Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId, string accountId)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchCustomerBookings"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                var query = new Query
                {
                    ["locationNumbers"] = locationNumber,
                    ["contactId"] = contactId,
                    ["accountId"] = accountId
                };

                return await client.GetListAsync<BookingDto>("bookings", query, RequestMode.Extended).ConfigureAwait(false);
            }
        }

        public Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate)
        {
            // Delegates with a null product-type list.
            return SearchAllBookings(centreNumber, fromDate, toDate, null);
        }

        /// <summary>
        /// Booked and unbooked periods of the centre's inventory, filtered in the request body. A
        /// null product-type list asks for every product type.
        /// </summary>
        public async Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate, int[] productTypeId)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchAllBookings"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The centre number must parse as an integer in the invariant culture: "1234"
                // becomes [1234], while "ABC" throws FormatException before any request is made.
                var filter = new BookingExtendedDto
                {
                    LocationNumbers = new[] { int.Parse(centreNumber, CultureInfo.InvariantCulture) },
                    ProductTypeIds = productTypeId,
                    StartDate = fromDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                    EndDate = toDate.ToString(DateFormat, CultureInfo.InvariantCulture)
                };

                // The filter goes in a POST body to bookings/extended instead of a query string.
                return await client.PostAsync<BookingExtendedDto, IEnumerable<BookingDto>>("bookings/extended", filter).ConfigureAwait(false);
            }
        }

        public async Task<BookingDto> GetBooking(string id)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetBooking"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                return await client.GetAsync<BookingDto>("bookings", id, RequestMode.Extended).ConfigureAwait(false);
            }
        }

        public async Task<Invitees> GetBookingInvitation(string bookingReference)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetBookingInvitation"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The booking reference forms part of the path, so the invitees belong to that one
                // booking.
                return await client.GetAsync<Invitees>($"bookings/{bookingReference}/invitees").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The price is the booking's own price; a booking that is not found gives zero.
        /// </summary>
        public async Task<decimal> GetBookingPrice(string bookingReference)
        {
            // Costs a full extended booking read; only Price is kept from it.
            var booking = await GetBooking(bookingReference).ConfigureAwait(false);
            return booking?.Price ?? decimal.Zero;
        }

        /// <summary>
        /// Returns the booking id once the notes job completes; null while earlier changes are
        /// still being processed or when the job fails.
        /// </summary>
        public async Task<string> SaveComments(string bookingId, Notes notes, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SaveComments"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The PUT starts a notes job. A null response skips the wait and ends in a null
                // result.
                var jobStatus = await client.PutAsync<Notes, JobStatus>($"bookings/{bookingId}/notes", notes).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // The started job is replaced by the final polled status, or by null on
                    // timeout or cancellation.
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
                }

                // The id comes from the polled status, not from the first response; any status
                // other than exactly "Completed" gives null.
                return jobStatus?.Status == "Completed" ? jobStatus.CorrelatedEntityId : null;
            }
        }

        public async Task<bool> BookingCheckIn(string bookingId, BookingCheckinDto booking, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "BookingCheckIn"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // Check-in is a job on the Bookings API. The booking id goes in the path and the
                // check-in data in the body.
                var jobStatus = await client.PutAsync<BookingCheckinDto, JobStatus>($"bookings/{bookingId}/checkin", booking).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
                }

                // False covers no job, timeout, cancellation, and a Failed or Cancelled job alike.
                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        /// <summary>
        /// Returns the final job status; the caller checks it against "Completed". No job gives an
        /// empty string.
        /// </summary>
        public async Task<string> BookingCheckOut(BookingCheckoutCommand checkoutCommand, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "BookingCheckOut"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The path takes the booking id from the command itself, so the command must carry
                // it.
                var jobStatus = await client.PutAsync<BookingCheckoutCommand, JobStatus>($"bookings/{checkoutCommand.BookingId}/checkout", checkoutCommand).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
                }

                // A failed job returns "Failed" and a cancelled one "Cancelled". Timeout and
                // cancellation of the wait also give the empty string, since the wait returns
                // null.
                return jobStatus?.Status ?? string.Empty;
            }
        }

        public async Task<BookingCheckoutAdditionalFeesDto> GetCheckoutAdditionalFees(string bookingId, int endHour, int endMinute,
            IEnumerable<string> telephoneExtensions, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetCheckoutAdditionalFees"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The end time goes as separate hour and minute values: 17:30 becomes endHour=17
                // and endMinute=30.
                var query = new Query
                {
                    ["endHour"] = endHour.ToString(CultureInfo.InvariantCulture),
                    ["endMinute"] = endMinute.ToString(CultureInfo.InvariantCulture)
                };

                if (telephoneExtensions != null)
                {
                    // Extensions are joined with commas, ["201", "202"] becoming "201,202"; an
                    // empty list sends an empty value, while null leaves the key out.
                    query["telephoneExtensions"] = string.Join(",", telephoneExtensions);
                }

                // The booking id plus "/checkout-fees" is the key read under "bookings", together
                // with the end-time query.
                return await client.GetAsync<BookingCheckoutAdditionalFeesDto>("bookings", $"{bookingId}/checkout-fees", query).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Parking sold as a booking; the finished job is returned as it is.
        /// </summary>
        public async Task<JobStatus> AddParkingInventory(BookingDto parkingSale, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "AddParkingInventory"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // Parking is posted as a booking sale to bookings/parking and runs as a job on the
                // Bookings API.
                var jobStatus = await client.PostAsync<BookingDto, JobStatus>("bookings/parking", parkingSale).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // The polled status is returned whatever it is, Failed included, and null on
                    // timeout, so the caller must check Status itself.
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return jobStatus;
            }
        }

        #endregion

        #region Business lounge

        public async Task<IEnumerable<BusinessLoungeVisitDto>> GetLoungeVisits(string locationNumber)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetLoungeVisits"))
            {
                // Lounge visits are read from the Products API, while the lounge price below comes
                // from the Business API.
                var client = _apiFactory.GetClient(AuthToken, "Products");
                var query = new Query
                {
                    ["locationNumber"] = locationNumber
                };

                return await client.GetListAsync<BusinessLoungeVisitDto>("loungevisits", query).ConfigureAwait(false);
            }
        }

        public async Task<BusinessLoungePrice> GetBusinessLoungePrice(string locationNumber)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetBusinessLoungePrice"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Business");
                // The location number forms the path; the price is read directly, with no job.
                return await client.GetAsync<BusinessLoungePrice>($"locations/{locationNumber}/loungeprice").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the new visit id once the check-in job completes; null or empty means the
        /// check-in failed.
        /// </summary>
        public async Task<string> BusinessLoungeBookingCheckIn(BookingCheckinDto booking, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "BusinessLoungeBookingCheckIn"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Products");
                // Posting to loungevisits creates the visit as a job on the Products API, which is
                // polled on the same API.
                var jobStatus = await client.PostAsync<BookingCheckinDto, JobStatus>("loungevisits", booking).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Products", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
                }

                // The correlated entity of the completed job is the new visit's id.
                return jobStatus?.Status == "Completed" ? jobStatus.CorrelatedEntityId : null;
            }
        }

        public async Task<bool> BusinessLoungeCheckOut(BusinessLoungeVisit businessLoungeVisit, CancellationToken cancellationToken)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "BusinessLoungeCheckOut"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Products");
                // The visit id goes in the path and the whole visit in the body.
                var jobStatus = await client.PutAsync<BusinessLoungeVisit, JobStatus>($"loungevisits/{businessLoungeVisit.Id}/checkout", businessLoungeVisit).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Products", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
                }

                // False covers no job, timeout, cancellation, and any final status other than
                // "Completed".
                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        #endregion

        #region Sales and pricing

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete)
        {
            // This and the next three overloads insert null as the second argument of a wider
            // GetServiceSales overload and pass the rest through unchanged.
            return GetServiceSales(locationNumber, null, accountId, isBillingComplete);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring)
        {
            return GetServiceSales(locationNumber, null, accountId, isBillingComplete, isRecurring);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring, string bookingId)
        {
            return GetServiceSales(locationNumber, null, accountId, isBillingComplete, isRecurring, bookingId);
        }

        public Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring, string bookingId,
            DateTime? startDate, string serviceId)
        {
            return GetServiceSales(locationNumber, null, accountId, isBillingComplete, isRecurring, bookingId, startDate, serviceId);
        }

        public async Task<SaleItemDto> GetSale(string id)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetSale"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sales");
                // Reads one sale by id directly, with no job.
                return await client.GetAsync<SaleItemDto>("sales", id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the new sale id once the job completes; null means the sale was not added.
        /// </summary>
        public async Task<string> AddSale(bool recurring, SaleItemDto saleItem, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "AddSale"))
            {
                // Writes the flag onto the caller's own item before sending, so the recurring
                // argument overrides whatever the item carried, and the caller sees the change
                // afterwards.
                saleItem.IsRecurring = recurring;

                var client = _apiFactory.GetClient(AuthToken, "Sales");
                var jobStatus = await client.PostAsync<SaleItemDto, JobStatus>("sales", saleItem).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Sales", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return jobStatus?.Status == "Completed" ? jobStatus.CorrelatedEntityId : null;
            }
        }

        public async Task<string> UpdateSale(string saleItemId, SaleItemDto saleItem, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "UpdateSale"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sales");
                // The sale id is in the path; the correlated entity of the completed job is
                // returned, null otherwise.
                var jobStatus = await client.PutAsync<SaleItemDto, JobStatus>($"sales/{saleItemId}", saleItem).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Sales", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return jobStatus?.Status == "Completed" ? jobStatus.CorrelatedEntityId : null;
            }
        }

        public async Task<bool> AddVolumeSales(IEnumerable<SaleItemDto> saleItems, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "AddVolumeSales"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sales");
                // The batch goes as one request and one job, so the single bool reports on all
                // items together.
                var jobStatus = await client.PostAsync<IEnumerable<SaleItemDto>, JobStatus>("sales/batch", saleItems).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Sales", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        public async Task<bool> DeleteSale(int id, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "DeleteSale"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sales");
                // The DELETE returns a job rather than a body, and its completion decides the
                // result.
                var jobStatus = await client.DeleteAsync<JobStatus>($"sales/{id}").ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Sales", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        public async Task<SaleItemPriceResponse> CalculateItemPrice(SaleItemPrice saleItem)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "CalculateItemPrice"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Pricing");
                // Pricing calls return their response directly, with no job to wait for.
                return await client.PostAsync<SaleItemPrice, SaleItemPriceResponse>("saleitemprice", saleItem).ConfigureAwait(false);
            }
        }

        public async Task<AgreementPriceResponseDto> CalculateAgreementPrice(AgreementPriceRequestDto agreementPriceRequest)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "CalculateAgreementPrice"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Pricing");
                // Agreement prices are computed on the Pricing API like item prices, again without
                // a job.
                return await client.PostAsync<AgreementPriceRequestDto, AgreementPriceResponseDto>("agreementprice", agreementPriceRequest).ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<PriceListDto>> GetPriceList(string countryIsoCode, string productTypeId, string inventoryId)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetPriceList"))
            {
                var client = _apiFactory.GetClient(AuthToken, "InventoryPricing");
                // The price list is read from the InventoryPricing API, filtered by country,
                // product type and inventory.
                var query = new Query
                {
                    ["countryISOCode"] = countryIsoCode,
                    ["productTypeId"] = productTypeId,
                    ["inventoryId"] = inventoryId
                };

                return await client.GetListAsync<PriceListDto>("pricelist", query).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Null or empty arguments are left out of the rule lookup. The service sale goes as the
        /// sale id and the inventory sale as the booking id.
        /// </summary>
        public Task<BusinessRulesMetadataDto> GetBusinessRule(string locationNumber, string accountId, string serviceId, string serviceSaleId,
            string inventorySaleId = null, string productTypeId = null, string inventoryId = null, string ruleType = null, int[] invoiceLineItemIds = null)
        {
            // The keys come from BreParameter, so the same argument names are used by every rule
            // lookup.
            var query = new Query
            {
                [BreParameter.LocationNumber] = locationNumber,
                [BreParameter.AccountId] = accountId,
                [BreParameter.ServiceId] = serviceId,
                [BreParameter.SaleId] = serviceSaleId,
                [BreParameter.BookingId] = inventorySaleId,
                [BreParameter.ProductTypeId] = productTypeId,
                [BreParameter.InventoryId] = inventoryId,
                [BreParameter.RuleType] = ruleType
            };

            if (invoiceLineItemIds != null)
            {
                // Ids are joined with commas, [3, 8] becoming "3,8"; a null array leaves the key
                // out.
                query[BreParameter.InvoiceLineItemIds] = string.Join(",", invoiceLineItemIds);
            }

            // Both rule lookups go through the generic GetBusinessRules with the query built here.
            return GetBusinessRules<BusinessRulesMetadataDto>(query);
        }

        /// <summary>
        /// The service's rules for the given period; volume sales ask for the volume-sales rules.
        /// </summary>
        public Task<BusinessRulesMetadataDto> GetServiceDiscountBusinessRule(string locationNumber, string accountId, string serviceId, DateTime startDate, DateTime endDate, bool isVolumeSales)
        {
            var query = new Query
            {
                [BreParameter.LocationNumber] = locationNumber,
                [BreParameter.AccountId] = accountId,
                [BreParameter.ServiceId] = serviceId,
                [BreParameter.StartDate] = startDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                [BreParameter.EndDate] = endDate.ToString(DateFormat, CultureInfo.InvariantCulture)
            };

            // Without the flag no rule type is sent, so only the service and period select the
            // rules.
            if (isVolumeSales)
            {
                query[BreParameter.RuleType] = "servicevolumesales";
            }

            return GetBusinessRules<BusinessRulesMetadataDto>(query);
        }

        #endregion

        #region Terminations and agreements

        public async Task<BookingTermination> PrepareBookingTermination(BookingTerminationDto bookingTermination, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "PrepareBookingTermination"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The typed JobStatus lets the finished job carry the prepared termination as its
                // Result.
                var jobStatus = await client.PostAsync<BookingTerminationDto, JobStatus<BookingTerminationDto>>("terminations", bookingTermination).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // The generic wait keeps Result typed as the termination DTO.
                    jobStatus = await WaitForJobToComplete<BookingTerminationDto>("Bookings", jobStatus.JobId, token).ConfigureAwait(false);
                }

                // Result is read whatever the final status. On no job, timeout or cancellation,
                // FromDto receives null.
                return BookingTermination.FromDto(jobStatus?.Result);
            }
        }

        public async Task<BookingTermination> AddAttachmentToTermination(string id, BookingTerminationAttachment attachment, CancellationToken token)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "AddAttachmentToTermination"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // The termination id is in the path; the attachment job returns the updated
                // termination.
                var jobStatus = await client.PostAsync<BookingTerminationAttachment, JobStatus<BookingTerminationDto>>($"terminations/{id}/attachments", attachment).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete<BookingTerminationDto>("Bookings", jobStatus.JobId, token).ConfigureAwait(false);
                }

                return BookingTermination.FromDto(jobStatus?.Result);
            }
        }

        public async Task<bool> UpdateBookingAutoRenewalPrice(string bookingId, decimal amount)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "UpdateBookingAutoRenewalPrice"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                // One booking is wrapped as a one-entry batch, since the endpoint takes a list of
                // renewal prices.
                var renewalPrices = new UpdateBookingAutoRenewalPricesDto
                {
                    BookingRenewalPrices = new List<UpdateBookingAutoRenewalPriceDto>
                    {
                        new UpdateBookingAutoRenewalPriceDto { BookingId = bookingId, Amount = amount }
                    }
                };

                var jobStatus = await client.PutAsync<UpdateBookingAutoRenewalPricesDto, JobStatus>("bookings/renewalprices", renewalPrices).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // CancellationToken.None means this wait ends only on a final status or when
                    // the attempts run out.
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        public async Task<bool> SendRenewalPriceEmailRequest(RenewalPriceEmailRequestDto renewalPriceEmailRequest)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SendRenewalPriceEmailRequest"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                var jobStatus = await client.PostAsync<RenewalPriceEmailRequestDto, JobStatus>("renewalpriceemail", renewalPriceEmailRequest).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    // Also waits without a token, so only a final status or the attempt limit ends
                    // it.
                    jobStatus = await WaitForJobToComplete("Bookings", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        #endregion

        #region Invoices

        public async Task<IEnumerable<Invoice>> SearchInvoices(string locationNumber, string accountId, Continuation token, string searchText = null)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchInvoices"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Invoices");
                var query = new Query
                {
                    ["locationNumber"] = locationNumber,
                    ["accountId"] = accountId,
                    ["searchText"] = searchText
                };

                // The continuation token is passed on to the list call for paging, and the request
                // mode is left null.
                var invoices = await client.GetListAsync<InvoiceDto>("invoices", query, null, token).ConfigureAwait(false);
                // A null list stays null rather than empty; otherwise each DTO is mapped and the
                // list is built at once.
                return invoices?.Select(Invoice.FromDto).ToList();
            }
        }

        public async Task<IEnumerable<LineItem>> GetLineItems(string invoiceId)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetLineItems"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Invoices");
                var lineItems = await client.GetListAsync<LineItemDto>($"invoices/{invoiceId}/lineitems").ConfigureAwait(false);
                // As with invoices, a null response gives null, not an empty list.
                return lineItems?.Select(LineItem.FromDto).ToList();
            }
        }

        /// <summary>
        /// Throws when the credit job does not complete, so the caller keeps the requests.
        /// </summary>
        public async Task SubmitCreditRequests(string invoiceId, IEnumerable<CreditRequest> creditRequests)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SubmitCreditRequests"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Invoices");
                // Each request is mapped with ToDto and the whole set goes in one container.
                var credits = new CreditRequestContainerDto
                {
                    Credits = creditRequests.Select(creditRequest => creditRequest.ToDto()).ToList()
                };

                var jobStatus = await client.PostAsync<CreditRequestContainerDto, JobStatus>($"invoices/{invoiceId}/credits", credits).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Invoices", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                // No job counts as not completed too; the exception then carries "NoJob" as its
                // status.
                if (jobStatus?.Status != "Completed")
                {
                    throw new ProtonClientException($"Credit requests for invoice {invoiceId} were not completed", jobStatus?.Status ?? "NoJob");
                }
            }
        }

        #endregion

        #region Service requests

        public async Task<IEnumerable<ServiceRequest>> SearchServiceRequestsCatalogue(string serviceRequestTypeName, string serviceRequestSource)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "SearchServiceRequestsCatalogue"))
            {
                // The catalogue is read from the Operations API, filtered by type name and source.
                var client = _apiFactory.GetClient(AuthToken, "Operations");
                var query = new Query
                {
                    ["serviceRequestTypeName"] = serviceRequestTypeName,
                    ["serviceRequestSource"] = serviceRequestSource
                };

                return await client.GetListAsync<ServiceRequest>("servicerequests/catalogue", query).ConfigureAwait(false);
            }
        }

        public Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id)
        {
            // Delegates with a null source.
            return GetServiceRequestsCatalogueItem(id, null);
        }

        /// <summary>
        /// An item that is not found throws ArgumentException, which callers read as "not found".
        /// </summary>
        public async Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id, string source)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetServiceRequestsCatalogueItem"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Operations");
                var query = new Query
                {
                    ["serviceRequestSource"] = source
                };

                var catalogueItem = await client.GetAsync<ServiceRequest>("servicerequests/catalogue", id, query).ConfigureAwait(false);
                // A null response is turned into an exception here instead of a null result.
                if (catalogueItem == null)
                {
                    throw new ArgumentException($"Service request catalogue item '{id}' was not found", nameof(id));
                }

                return catalogueItem;
            }
        }

        /// <summary>
        /// Returns the new ticket's id once the job completes; null means no ticket was created.
        /// </summary>
        public async Task<string> CreateServiceRequest(ServiceRequest serviceRequest)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "CreateServiceRequest"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Operations");
                // The ticket is created as a job on the Operations API and polled there.
                var jobStatus = await client.PostAsync<ServiceRequest, JobStatus>("servicerequests", serviceRequest).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Operations", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                return jobStatus?.Status == "Completed" ? jobStatus.CorrelatedEntityId : null;
            }
        }

        /// <summary>
        /// The request parts go as a multipart form: the service request as the "object" part and
        /// any file as an "attachment" part.
        /// </summary>
        public async Task<bool> CreateCrmServiceRequest(List<object> requestData)
        {
            // The argument check runs before the tracker is created, so a null list throws without
            // a tracked call.
            if (requestData == null)
            {
                throw new ArgumentNullException(nameof(requestData));
            }

            using (TelemetryService.CreateTracker("RemoteApi", "CreateCrmServiceRequest"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Operations");
                var jobStatus = await client.PostFilesAsync<JobStatus>("servicerequests/crm", requestData).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Operations", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                // False covers no job, attempts running out, and any final status other than
                // "Completed".
                return jobStatus != null && jobStatus.Status == "Completed";
            }
        }

        /// <summary>
        /// Sent like a CRM service request, with every receipt as an attachment. Returns the
        /// completed job, or null when the inquiry was not accepted.
        /// </summary>
        public async Task<object> PostEmployeeExpenseInquiry(EmployeeExpenseInquiry employeeExpenseInquiry, List<FileModel> files)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "PostEmployeeExpenseInquiry"))
            {
                // The inquiry is the first part and the receipts follow, so two receipts give a
                // list of three.
                var requestData = new List<object> { employeeExpenseInquiry };
                if (files != null)
                {
                    requestData.AddRange(files);
                }

                var client = _apiFactory.GetClient(AuthToken, "Operations");
                // Uses the same servicerequests/crm endpoint and multipart call as
                // CreateCrmServiceRequest.
                var jobStatus = await client.PostFilesAsync<JobStatus>("servicerequests/crm", requestData).ConfigureAwait(false);
                if (jobStatus != null)
                {
                    jobStatus = await WaitForJobToComplete("Operations", jobStatus.JobId, CancellationToken.None).ConfigureAwait(false);
                }

                // The completed JobStatus itself is returned as the object; any other outcome
                // gives null.
                return jobStatus?.Status == "Completed" ? jobStatus : null;
            }
        }

        /// <summary>
        /// The path is the part after "/attachments/" in a ticket description's image source.
        /// </summary>
        public async Task<byte[]> GetServiceRequestAttachment(string relativePathToAttachment)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetServiceRequestAttachment"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Operations");
                // The attachment is returned as raw bytes read from attachments/ plus the given
                // relative path.
                return await client.GetAsync<byte[]>($"attachments/{relativePathToAttachment}").ConfigureAwait(false);
            }
        }

        #endregion
    }
}
