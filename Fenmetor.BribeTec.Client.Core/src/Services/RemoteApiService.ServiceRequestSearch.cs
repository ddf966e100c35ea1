/*
 * Builds and sends remote API calls for the operations, sales and bookings services on a
 * RemoteApiService partial class. SearchServiceRequests turns an OperationsSearchServiceRequest
 * into a SearchQuery with a field list, sort clauses and an OData filter string. It posts that
 * query to the Operations advanced-search endpoint and maps each returned DTO to a Ticket through
 * MapServiceRequestDtoToTicket. GetServiceSales pages through the Sales API until a short page
 * arrives, and ConfirmBookingTermination sends the chosen exit fees and then waits on the returned
 * job. Each method gets its client from _apiFactory with the shared AuthToken and runs inside a
 * telemetry tracker that is disposed when the method returns or throws.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.AzureSearch;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public partial class RemoteApiService : IApiService
    {
        public async Task<IEnumerable<Ticket>> SearchServiceRequests(OperationsSearchServiceRequest request)
        {
            using (var telemetryCollection = this.TelemetryService.CreateTracker("RemoteApi", nameof(this.SearchServiceRequests)))
            {
                var searchClient = this._apiFactory.GetClient(this.AuthToken, apiName: "Operations");

                var query = new SearchQuery();

                // Fields the search index is asked to return for each hit;
                // MapServiceRequestDtoToTicket can only fill what is listed here.
                var select = new List<string> { "Id", "SubCategoryId", "StatusReasonId", "StatusReasonId", "ExternalReferenceIds", "RequesterEmail", "ContactId", "AccountId",
                        "StatusReasonId", "State", "AssignedUser", "AssignedTeam", "Description", "EditDate", "CreateDate","ServiceRequestSource", "ResolvedDate", "ClosedDate", "TagsList", "AccountName" };

                query.Select = select.Select(field => field.ToString());

                var orderby = query.OrderBy;

                if ((orderby == null || !orderby.Any()))
                {
                    // Clauses are added in a fixed order, so ResolvedDate sorts first, then
                    // ClosedDate, then CreateDate, whatever order the caller set them in; with
                    // none set OrderBy becomes an empty list.
                    var multipleOrderby = new List<string>();
                    if (request.ResolvedDateQueryOrder.HasValue)
                    {
                        var sortOrder = GetQueryOrderAsString(request.ResolvedDateQueryOrder.Value);
                        multipleOrderby.Add($"ResolvedDate {sortOrder}");
                    }

                    if (request.ClosedDateQueryOrder.HasValue)
                    {
                        var sortOrder = GetQueryOrderAsString(request.ClosedDateQueryOrder.Value);
                        multipleOrderby.Add($"ClosedDate {sortOrder}");
                    }

                    if (request.CreateDateOrder.HasValue)
                    {
                        var sortOrder = GetQueryOrderAsString(request.CreateDateOrder.Value);
                        multipleOrderby.Add($"CreateDate {sortOrder}");
                    }

                    query.OrderBy = new List<string>(multipleOrderby);
                }

                // Every filter starts from this visibility clause and each later condition is
                // appended with " and ", so all conditions must hold together.
                var temp = "HiddenFromLocation eq false";

                if (request.Source == TicketSource.Samanage)
                {
                    // Samanage requests also match documents where HiddenFromLocation has no
                    // value.
                    temp = "(HiddenFromLocation eq false or HiddenFromLocation eq null)";
                }

                var filter = new StringBuilder(temp);

                if (!string.IsNullOrEmpty(request.LocationNumbers))
                {
                    // The value is placed inside single quotes, so EscapeODataString doubles any
                    // quote it contains to keep the literal closed.
                    filter.Append($" and LocationNumber eq '{EscapeODataString(request.LocationNumbers)}'");
                }

                if (request.CreatedTo.HasValue)
                {
                    // ToUniversalTime converts Local and Unspecified kinds to UTC, and the result
                    // is then cut down to the whole hour before formatting with the round-trip "O"
                    // pattern.
                    DateTime? createdTo = request.CreatedTo.Value.ToUniversalTime();
                    // This upper bound is exclusive and is pushed one day past the truncated hour:
                    // an input of 14:37 UTC becomes "CreateDate lt" 14:00 UTC on the following
                    // day.
                    filter.Append(
                        $" and CreateDate lt {string.Format("{0:O}", new DateTime(createdTo.Value.Year, createdTo.Value.Month, createdTo.Value.Day, createdTo.Value.Hour, 0, 0, DateTimeKind.Utc).AddDays(1))}");

                    createdTo = null;
                }

                if (request.CreatedFrom.HasValue)
                {
                    DateTime? createdFrom = request.CreatedFrom.Value.ToUniversalTime();
                    // Lower bounds use "ge" on the truncated hour, so an input of 09:20 UTC
                    // includes everything from 09:00 UTC onward.
                    filter.Append(
                        $" and CreateDate ge {string.Format("{0:O}", new DateTime(createdFrom.Value.Year, createdFrom.Value.Month, createdFrom.Value.Day, createdFrom.Value.Hour, 0, 0, DateTimeKind.Utc))}");

                    createdFrom = null;
                }

                if (request.ResolvedDateTo.HasValue)
                {
                    DateTime? resolvedTo = request.ResolvedDateTo.Value.ToUniversalTime();
                    // Unlike CreatedTo, no day is added here: an input of 14:37 UTC becomes
                    // "ResolvedDate lt" 14:00 UTC on the same day.
                    filter.Append(
                        $" and ResolvedDate lt {string.Format("{0:O}", new DateTime(resolvedTo.Value.Year, resolvedTo.Value.Month, resolvedTo.Value.Day, resolvedTo.Value.Hour, 0, 0, DateTimeKind.Utc))}");

                    resolvedTo = null;
                }

                if (request.ResolvedDateFrom.HasValue)
                {
                    DateTime? resolvedFrom = request.ResolvedDateFrom.Value.ToUniversalTime();
                    filter.Append(
                        $" and ResolvedDate ge {string.Format("{0:O}", new DateTime(resolvedFrom.Value.Year, resolvedFrom.Value.Month, resolvedFrom.Value.Day, resolvedFrom.Value.Hour, 0, 0, DateTimeKind.Utc))}");

                    resolvedFrom = null;
                }

                if (request.ClosedDateTo.HasValue)
                {
                    DateTime? closedTo = request.ClosedDateTo.Value.ToUniversalTime();
                    filter.Append(
                        $" and ClosedDate lt {string.Format("{0:O}", new DateTime(closedTo.Value.Year, closedTo.Value.Month, closedTo.Value.Day, closedTo.Value.Hour, 0, 0, DateTimeKind.Utc))}");

                    closedTo = null;
                }

                if (request.ClosedDateFrom.HasValue)
                {
                    DateTime? closedFrom = request.ClosedDateFrom.Value.ToUniversalTime();
                    filter.Append(
                        $" and ClosedDate ge {string.Format("{0:O}", new DateTime(closedFrom.Value.Year, closedFrom.Value.Month, closedFrom.Value.Day, closedFrom.Value.Hour, 0, 0, DateTimeKind.Utc))}");

                    closedFrom = null;
                }

                if (request.StatusReasonIds != null && request.StatusReasonIds.Any())
                {
                    // Status ids are OR-ed inside one parenthesised group; two ids a and b give "
                    // and (StatusReasonId eq 'a' or StatusReasonId eq 'b')".
                    filter.Append(" and (");

                    var index = 0;

                    foreach (var status in request.StatusReasonIds)
                    {

                        // The index counter puts " or " only between terms, never before the first
                        // one.
                        if (index > 0)
                            filter.Append(" or ");

                        filter.Append($"StatusReasonId eq '{status.ToString()}'");
                        index++;
                    }

                    filter.Append(")");
                }

                if (request.CategoryIds != null && request.CategoryIds.Any())
                {
                    // Category ids follow the same OR-group pattern as status ids, and the whole
                    // group is AND-ed with the rest of the filter.
                    filter.Append(" and (");

                    var index = 0;

                    foreach (var category in request.CategoryIds)
                    {

                        if (index > 0)
                            filter.Append(" or ");

                        filter.Append($"CategoryId eq '{category.ToString()}'");
                        index++;
                    }

                    filter.Append(")");
                }

                if (!string.IsNullOrEmpty(request.CompanyId))
                {
                    // CRM matches on AccountId directly; other sources match when any entry of
                    // ExternalReferenceIds equals the composed company reference string.
                    filter.Append(request.Source == TicketSource.CRM
                        ? $" and AccountId eq '{EscapeODataString(request.CompanyId)}'"
                        : $" and ExternalReferenceIds/any(d:d eq 'Titan/Company/CompanyID={EscapeODataString(request.CompanyId)}')");
                }

                if (request.State != null)
                {
                    // Defaults to "eq", so any operator other than NotEquals filters for equality.
                    var temp1 = "eq";

                    switch (request.StateQueryOperator)
                    {

                        case ODataQueryOperator.Equals:
                            temp1 = "eq";
                            break;

                        case ODataQueryOperator.NotEquals:
                            temp1 = "ne";
                            break;
                    }

                    filter.Append($" and State {temp1} '{request.State}'");
                }

                var temp2 = (string)null;

                // Any source other than CRM or Samanage throws here, after the filter is built but
                // before any request is sent.
                switch (request.Source)
                {

                    case TicketSource.CRM:
                        temp2 = "CRM";
                        break;

                    case TicketSource.Samanage:
                        temp2 = "Samanage";
                        break;

                    default:
                        throw new NotSupportedException("This type is not supported here yet!");

                }

                if (!string.IsNullOrWhiteSpace(temp2))
                {
                    // The clause is written with the enum name of request.Source, so the index has
                    // to store the same text in ServiceRequestSource.
                    filter.Append(
                        $" and {nameof(ServiceRequestItemDto.ServiceRequestSource)} eq '{request.Source}'");
                }

                if (!string.IsNullOrWhiteSpace(request.RequestorEmailAddress))
                {
                    filter.Append($" and RequesterEmail eq '{EscapeODataString(request.RequestorEmailAddress)}'");
                }

                if (request.Tags != null && request.Tags.Any())
                {
                    foreach (var tag in request.Tags)
                    {
                        // Each tag adds its own AND clause, so a ticket must carry every requested
                        // tag; names are lowercased before comparison.
                        filter.Append($" and TagsList/any(d:d/Name eq '{tag.ToString().ToLowerInvariant()}')");
                    }
                }

                query.Filter = filter.ToString();

                var searchUri = $"servicerequests/advancedsearch";
                if (!string.IsNullOrEmpty(request.QueryString))
                {
                    // With no query text the endpoint gets no searchtext parameter and only the
                    // filter, sort and paging narrow the results.
                    searchUri += $"?searchtext={Uri.EscapeDataString(request.QueryString)}";
                }

                query.PageSize = request.Token.PageSize;
                // The token's NextPage is one below the page sent: NextPage 0 requests Page 1.
                query.Page = request.Token.NextPage + 1;
                query.SearchMode = "All";
                var results = await searchClient.PostAsync<SearchQuery, AzureSearchQueryResult<ServiceRequestItemDto>>(
                    searchUri, query, request.Token, request.CancellationTokenSource.Token).ConfigureAwait(false);

                // A null response leaves resultObjects null, which skips mapping and returns an
                // empty list.
                var resultObjects = results?.Results.Select(resultItem => resultItem.Document);

                var foundTickets = new List<Ticket>();

                if (resultObjects != null && resultObjects.Any())
                {
                    // Mapping runs in parallel, but the results keep the order of the search
                    // ranking and the requested sort.
                    foundTickets.AddRange(resultObjects.AsParallel().AsOrdered().Select(serviceRequest =>
                        this.MapServiceRequestDtoToTicket(serviceRequest)));
                }

                return foundTickets;
            }
        }

        public async Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, IEnumerable<int> productIds, string accountId, bool isBillingComplete,
            bool? isRecurring = null, string bookingId = null, DateTime? startDate = null, string serviceId = null)
        {
            using (var telemetryCollection = this.TelemetryService.CreateTracker("RemoteApi", nameof(this.GetServiceSales)))
            {
                var api = this._apiFactory.GetClient(this.AuthToken, apiName: "Sales");
                var query = new Query();
                // Location, account and billing flag are always sent; a bool's ToString gives
                // "True" or "False".
                query["bookingLocationNumber"] = locationNumber;
                query["accountId"] = accountId;
                query["isBillingComplete"] = isBillingComplete.ToString();
                if (isRecurring.HasValue)
                {
                    query["isRecurring"] = isRecurring.ToString();
                }

                if (!string.IsNullOrEmpty(bookingId))
                {
                    query["bookingId"] = bookingId;
                }

                if (startDate.HasValue)
                {
                    // DateFormat with the invariant culture keeps the date text the same on every
                    // machine locale.
                    query["startDate"] = startDate?.ToString(DateFormat, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrEmpty(serviceId))
                {
                    query["serviceId"] = serviceId;
                }

                var page = 1;
                var pageDepth = 100;
                var items = new List<SaleItemDto>();
                bool hasMoreResults;
                do
                {
                    // The same query values are sent with every page; only the page number in the
                    // path changes between rounds.
                    var saleitems = await api.GetListAsync<SaleItemDto>($"sales?page={page}&pageDepth={pageDepth}&", query, RequestMode.Extended)
                        .ConfigureAwait(false);

                    // A null page counts as empty, which ends the loop.
                    var saleitems2 = saleitems ?? new List<SaleItemDto>();

                    items.AddRange(saleitems2);

                    // Another page is fetched only when this one came back with a nonzero multiple
                    // of 100 items: 100 items lead to page 2, 37 stop the loop, and an empty page
                    // after an exact 200 also stops it.
                    if (items.Any() && saleitems2.Any() && saleitems2.Count() % pageDepth == 0)
                    {
                        page++;
                        hasMoreResults = true;
                    }
                    else
                    {
                        hasMoreResults = false;
                    }
                } while (hasMoreResults);

                return items;
            }
        }

        public async Task<bool> ConfirmBookingTermination(BookingTermination termination, CancellationToken token)
        {
            using (var telemetryCollection = this.TelemetryService.CreateTracker("RemoteApi", nameof(this.ConfirmBookingTermination)))
            {
                // Returns false without calling the API when the termination or its Id is null.
                if (termination?.Id == null)
                    return false;

                var api = this._apiFactory.GetClient(this.AuthToken, apiName: "Bookings");
                var confirmData = new SelectedExitFeesDto
                {
                    SelectedExitFees = termination?.ExitFees?.Select(d => d.ToDto()) ?? new List<ExitFeeDto>()
                };

                var result = await api
                    .PutAsync<SelectedExitFeesDto, JobStatus>("terminations/" + termination.Id + "/confirm",
                        confirmData)
                    .ConfigureAwait(false);

                // The PUT answers with a job rather than the final outcome; WaitForJobToComplete
                // is awaited on the same Bookings API with the caller's token.
                if (result != null)
                {
                    result = await this
                        .WaitForJobToComplete("Bookings", result.JobId, token)
                        .ConfigureAwait(false);
                }

                // Only a final status text of exactly "Completed" counts as success; a null job at
                // either step returns false.
                return result != null && result.Status == "Completed";
            }
        }

        private static string EscapeODataString(string value)
        {
            // Doubles each single quote for OData string literals, so O'Brien becomes O''Brien;
            // null stays null.
            return value?.Replace("'", "''");
        }

        private static string GetQueryOrderAsString(QueryOrder queryOrder)
        {
            // Every value other than Descending maps to "asc".
            return queryOrder == QueryOrder.Descending ? "desc" : "asc";
        }

        private Ticket MapServiceRequestDtoToTicket(ServiceRequestItemDto serviceRequest)
        {
            // Called from Parallel.ForEach workers, so the reference lookup is waited for before
            // the mapping, as SearchServiceRequestTickets does.
            ReferenceTranslator?.TranslateReferences(serviceRequest).Wait();
            // FromDto runs after the translation wait so it reads the translated references; when
            // ReferenceTranslator is null that step is skipped and the DTO is mapped as it
            // arrived.
            return serviceRequest.FromDto();
        }
    }
}
