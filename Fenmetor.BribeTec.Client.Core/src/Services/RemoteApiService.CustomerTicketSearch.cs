/*
 * Builds search and list requests for the remote API and turns the responses into client objects.
 * Each method opens a telemetry tracker and gets an HTTP client for a named service area from
 * _apiFactory using the current AuthToken. It then sends a query and maps what comes back. The
 * customer methods post a SearchQuery to the Companies advancedsearch endpoint, and the e-file
 * method sends a paged GET query to Efiles. The ticket search builds an OData filter from the
 * request's options, then pages through TicketSearchRequest 200 items at a time, translating each
 * item's references in parallel and checking the request's cancellation token between pages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.AzureSearch;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public partial class RemoteApiService : IApiService
    {
		#region Search

		/// <summary>
		/// Posts a customer search and returns the matched documents. The caller's params become
		/// the query first. The selected fields and search mode are then always overwritten, while
		/// a caller's own order and search fields are kept if given.
		/// </summary>
		public async Task<IEnumerable<CustomerSearchResult>> SearchCustomers(string searchText, CustomerSearchParams customerSearchParams = null)
        {
            // An empty search text sends no query string at all. Otherwise hyphens become spaces,
            // the text is escaped as URI data and a trailing * gives a prefix match. For example,
            // "Smith-Jones" becomes "?searchText=Smith%20Jones*".
            var filter = string.IsNullOrEmpty(searchText) ? string.Empty : $"?searchText={Uri.EscapeDataString(searchText.Replace('-', ' '))}*";
            // The filter is appended straight after the endpoint name, so a non-empty filter must
            // begin with "?".
            var path = $"advancedsearch{filter}";

            using (var tracker = Telemetry.CreateTracker("RemoteApi", "SearchCustomers"))
            {
				// Both customer methods here use the "Companies" client and the same
				// advancedsearch endpoint.
				var client = _apiFactory.GetClient(AuthToken, "Companies");

                var query = customerSearchParams.ToDto();
                // This replaces any fields the params chose, so every result carries the same
                // columns, including membership data and record type. The LINQ Select is deferred,
                // so the names are produced when the query is enumerated, for example when it is
                // serialized.
                query.Select = new List<Field>
                {
                    Field.id,
                    Field.ContactId,
                    Field.name,
                    Field.addressLine1,
					Field.state,
					Field.suburb,
					Field.region,
                    Field.genericCountryCode,
                    Field.phoneNumber,
                    Field.tier,
                    Field.tierBoost,
                    Field.gsaIndicator,
					Field.MembershipIds,
					Field.membershipTypes,
					Field.membershipStatuses,
					Field.RecordType,
					Field.membershipSummary,
					Field.division
				}.Select(field => field.ToString());
                // The default order applies only when the params gave no list or an empty one. A
                // caller's order is kept unchanged.
                if (query.OrderBy == null || !query.OrderBy.Any())
                {
                    query.OrderBy = new List<string>()
                    {
                        Field.name.ToString(),
                        Field.region.ToString(),
                        Field.suburb.ToString()
                    };
                }

                // The default search fields add dunsNumber to the three ordering fields, so the
                // text can match a DUNS number even though results are never sorted by it.
                if (query.SearchFields == null || !query.SearchFields.Any())
                {
                    query.SearchFields = new List<string>()
                    {
                        Field.name.ToString(),
                        Field.region.ToString(),
                        Field.suburb.ToString(),
                        Field.dunsNumber.ToString()
                    };
                }
                // With "All", every term in the search text must match, not just any one of them.
                query.SearchMode = "All";
				var customerLookupResponse = await client.PostAsync<SearchQuery, CustomerSearchQueryResult>(path, query).ConfigureAwait(false);

				// Results are projected lazily to their documents. A null response or null Results
				// gives null rather than an empty sequence.
				return customerLookupResponse?.Results?.Select(r => r.Document);
            }
        }

        /// <summary>
        /// Finds the main contact record for one contact ID and returns its memberships. Only the
        /// first hit is read, so any further matches are ignored, and no hit gives null.
        /// </summary>
        public async Task<IEnumerable<MembershipDto>> GetContactMemberships(string contactId)
        {
            using (var tracker = Telemetry.CreateTracker("RemoteApi", "GetContactMemberships"))
            {
                // No searchText query string is added here, so matching rests only on the filter.
                var path = $"advancedsearch";
				var client = _apiFactory.GetClient(AuthToken, "Companies");
                
                // All three rules must hold: record type Main, customer type Contact and the given
                // contact ID. ProcessRule turns the combined rule into the filter string that is
                // sent.
                var rule = new AndRule(new IFilterRule[]
                {
                    new RecordTypeRule("Main"),
                    new CustomerTypeRule("Contact"),
                    new ContactIdRule(contactId)
                });
                
                // Only the ID and membership summary are requested, which keeps the response to
                // the data this method reads.
                var select = new List<Field> {Field.id, Field.membershipSummary};
                var query = new SearchQuery()
                {
                    Filter = rule.ProcessRule(),
                    Select = select.Select(field => field.ToString())
                };
                query.SearchMode = "All";

                var customerLookupResponse = await client.PostAsync<SearchQuery, CustomerSearchQueryResult>(path, query).ConfigureAwait(false);

                return customerLookupResponse?.Results?.FirstOrDefault()?.Document?.ContactMemberships;
            }
        }

        #endregion

        #region Efile

        /// <summary>
        /// Lists one page of e-files for an account and category, newest first by CreateDate.
        /// </summary>
        public async Task<IEnumerable<EFile>> GetCompanyEfiles(string accountId, int categoryId, Continuation token)
        {
            using (var tracker = Telemetry.CreateTracker("RemoteApi", "GetCompanyEfiles"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Efiles");
                var query = new Query();
                query["accountId"] = accountId;
                query["categoryId"] = categoryId.ToString();
                // With a null token, the null-conditional chain makes pageSize null. The nullable
                // sum on the next line then has no value, so page becomes an empty string.
                query["pageSize"] = token?.PageSize.ToString();
                // The page sent is one past NextPage, so a token with NextPage 2 requests page
                // "3".
                query["page"] = (token?.NextPage + 1).ToString();
                query["orderBy"] = "CreateDate DESC";

                return await client.GetListAsync<EFile>("efiles", query).ConfigureAwait(false);
            }
        }

        #endregion

        #region Operations Ticketing

        /// <summary>
        /// Searches operations tickets matching the request and returns the tickets from every
        /// result page. A filter is built clause by clause, then the search text is set, then pages
        /// are fetched until the count the server reported is reached.
        /// </summary>
        public async Task<IEnumerable<Ticket>> SearchServiceRequestTickets(OperationsSearchServiceRequest request)
        {
            using (var tracker = Telemetry.CreateTracker("RemoteApi", "SearchServiceRequestTickets"))
            {
                // Stops before any request is sent if the caller has already cancelled.
                if (request.CancellationTokenSource.Token.IsCancellationRequested)
                {
                    request.CancellationTokenSource.Token.ThrowIfCancellationRequested();
                }

                var client = _apiFactory.GetClient(AuthToken, "Operations");

                // Results come newest first by createdDate, and "All" requires every search term
                // to match.
                var searchQuery = new SearchQuery
                {
                    SearchMode = "All",
                    OrderBy = new List<string> { "createdDate desc" }
                };

                // Each clause below checks whether the builder already holds text, so " and " goes
                // only between clauses and never at the start.
                var filter = new StringBuilder();

                if (!string.IsNullOrWhiteSpace(request.Requester))
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // Single quotes are doubled to escape them inside the quoted literal, so ab'c
                    // is sent as 'ab''c'.
                    filter.Append(string.Format("contactId eq '{0}'", request.Requester.Replace("'", "''")));
                }

                if (!string.IsNullOrWhiteSpace(request.BusinessLineType))
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append(string.Format("businessLineType eq '{0}'", request.BusinessLineType.Replace("'", "''")));
                }

                // The chosen statuses are ORed inside one parenthesised group, in the order
                // Closed, InProgress, Open. With none chosen, no status clause is added and
                // tickets of any status match.
                var statuses = new List<TicketStatus>();

                if (request.IncludeClosed)
                {
                    statuses.Add(TicketStatus.Closed);
                }

                if (request.IncludeInProgress)
                {
                    statuses.Add(TicketStatus.InProgress);
                }

                if (request.IncludeOpen)
                {
                    statuses.Add(TicketStatus.Open);
                }

                if (statuses.Count > 0)
                {
                    var statusFilter = string.Empty;

                    foreach (var status in statuses)
                    {
                        if (!string.IsNullOrWhiteSpace(statusFilter))
                        {
                            statusFilter += " or ";
                        }

                        // The enum name is quoted, so IncludeClosed with IncludeOpen gives
                        // "(status eq 'Closed' or status eq 'Open')".
                        statusFilter += string.Format("status eq '{0}'", status);
                    }

                    if (filter.Length > 1)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append("(" + statusFilter + ")");
                }

                // A missing date becomes DateTime.MinValue, which fails the test below, so an
                // unset bound adds no clause.
                var minDate = request.MinDate.GetValueOrDefault();

                if (minDate > DateTime.MinValue)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // Dates are sent as quoted text to the second with no time zone. Because ge
                    // and le are used, both bounds are inclusive.
                    filter.Append($"createdDate ge '{minDate.ToString("yyyy-MM-ddTHH:mm:ss")}'");
                }

                var maxDate = request.MaxDate.GetValueOrDefault();

                if (maxDate > DateTime.MinValue)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append($"createdDate le '{maxDate.ToString("yyyy-MM-ddTHH:mm:ss")}'");
                }

                // Filter Last Modified date
                var minModifiedDate = request.MinModifiedDate.GetValueOrDefault();

                // The modified-date bounds follow the same rules as the created-date bounds above,
                // and all four can be combined.
                if (minModifiedDate > DateTime.MinValue)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append($"modifiedDate ge '{minModifiedDate.ToString("yyyy-MM-ddTHH:mm:ss")}'");
                }

                var maxModifiedDate = request.MaxModifiedDate.GetValueOrDefault();

                if (maxModifiedDate > DateTime.MinValue)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append($"modifiedDate le '{maxModifiedDate.ToString("yyyy-MM-ddTHH:mm:ss")}'");
                }

                // Category values are cast to int and written unquoted, so categories 3 and 5 give
                // "(categoryId eq 3 or categoryId eq 5)".
                if (request.Category != null)
                {
                    var categoryFilter = string.Empty;

                    foreach (var categoryId in request.Category)
                    {
                        if (!string.IsNullOrWhiteSpace(categoryFilter))
                        {
                            categoryFilter += " or ";
                        }

                        categoryFilter += string.Format("categoryId eq {0}", (int)categoryId);
                    }

                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append("(" + categoryFilter + ")");
                }

                // Filter Sub Category
                var subCategoryFilter = string.Empty;
                if (request.SubCategory != null)
                {
                    foreach (var subCategoryId in request.SubCategory)
                    {
                        if (!string.IsNullOrWhiteSpace(subCategoryFilter))
                            subCategoryFilter += " or ";

                        // Subcategories use the same unquoted integer form as categories and go in
                        // their own ORed group.
                        subCategoryFilter += $"subCategoryId eq {(int)subCategoryId}";
                    }

                    if (filter.Length > 0)
                        filter.Append(" and ");

                    filter.Append("(" + subCategoryFilter + ")");
                }

                if (request.AccountId != null)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // AccountId is turned to text, quoted and escaped like the other string
                    // values.
                    filter.Append(string.Format("accountId eq '{0}'", request.AccountId.ToString().Replace("'", "''")));
                }

                var source = request.Source;

                if (source != null)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // Unlike the category and queue numbers, the source number is quoted, as in
                    // "sourceId eq '2'".
                    filter.Append(string.Format("sourceId eq '{0}'", (int)source));
                }

                var tagFilter = string.Empty;

                if (request.Tags != null)
                {
                    foreach (var ticketTag in request.Tags)
                    {
                        if (!string.IsNullOrWhiteSpace(tagFilter))
                        {
                            tagFilter += " or ";
                        }

                        // tags/any matches a ticket when any element of its tags collection equals
                        // the value. Several tags are ORed, so one matching tag is enough.
                        tagFilter += string.Format("tags/any(c: c eq '{0}')", ticketTag.ToString().Replace("'", "''"));
                    }

                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append("(" + tagFilter + ")");
                }

                var operationsAgentFilter = string.Empty;

                if (request.OperationsAgents != null)
                {
                    foreach (var operationsAgent in request.OperationsAgents)
                    {
                        // Entries spelled "null" in any letter case are skipped rather than
                        // matched as an agent name.
                        if (operationsAgent.ToLower() == "null")
                            continue;

                        if (!string.IsNullOrWhiteSpace(operationsAgentFilter))
                        {
                            operationsAgentFilter += " or ";
                        }

                        operationsAgentFilter += string.Format("operationsAgent eq '{0}'", operationsAgent.Replace("'", "''"));
                    }

                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    filter.Append("(" + operationsAgentFilter + ")");
                }

                var siteTags = string.Empty;

                if (request.SiteFilter != null && request.SiteFilter.Count > 0)
                {
                    var sites = request.SiteFilter;

                    for (var i = 0; i < sites.Count; i++)
                    {
                        // Each site is matched as a tag with a "Site_" prefix, so sites A and B
                        // give "tags/any(c: c eq 'Site_A') or tags/any(c: c eq 'Site_B')".
                        siteTags += string.Format("tags/any(c: c eq '{0}')", ("Site_" + sites[i]).Replace("'", "''"));

                        if (i + 1 < sites.Count)
                        {
                            siteTags += " or ";
                        }
                    }

                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // The site group is also ANDed with a required InOa tag, so a site match alone
                    // is not enough.
                    filter.Append("(" + siteTags + ") and tags/any(c: c eq 'InOa')");
                }

                // The null-conditional makes a null Queue compare as false, so no queue clause is
                // added. Queue values are written unquoted as ints.
                if (request.Queue?.Count > 0)
                {
                    var queues = request.Queue;
                    var queueFilter = string.Join(" or ", queues.Select(q => $"queue eq {(int)q}"));

                    if (filter.Length > 0)
                        filter.Append(" and ");

                    filter.Append($"({queueFilter})");
                }

                // If the user checked either "Queries" or "Notify Me", but not both, then the user doesn't
                // intend to see all tickets, but only see some of them. Add in that filter.
                if (request.NonCommercialFilterOption == NonCommercialFilterOption.Queries)
                {
                    // No extra filter is applied for queries: searching for the remaining tags
                    // adds several seconds per search, and such tickets are rare.
                }
                else if (request.NonCommercialFilterOption == NonCommercialFilterOption.Notifications)
                {
                    if (filter.Length > 0)
                    {
                        filter.Append(" and ");
                    }

                    // Only Notifications narrows the results, to tickets tagged with the NotifyMe
                    // enum name. Any other option adds nothing here.
                    filter.Append("tags/any(c: c eq '" + Fenmetor.BribeTec.Common.Data.Tickets.Enum.TicketTag.NotifyMe + "')");
                }
                // else you want to see all tickets, whether Queries or Notifications
 
                searchQuery.Filter = filter.ToString();

                // The search text is set inside an awaited Task.Run, so it is in place before the
                // first page is requested.
                await Task.Run(() =>
                {
                    var searchfields = new List<string>() { "CreatedDate", "ModifiedDate", "AccountId", "OperationsAgent", "AccountName", "SiteName", "CustomerData/ContactName", "CustomerData/ContactEmail", "CustomerData/ContactPhone", "Tags", "SourceName", "Status", "CategoryName", "SubCategoryName", "IssueDescription", "Resolution", "SubCategoryName" };

                    var searchFieldsFilter = request.SearchText;

                    // Hyphens become spaces, a trailing * gives a prefix match, and the whole text
                    // is wrapped in single quotes, so "abc-12" becomes "'abc 12*'".
                    searchFieldsFilter = searchFieldsFilter.Replace('-', ' ');
                    searchFieldsFilter = searchFieldsFilter + "*";

                    searchFieldsFilter = "'" + searchFieldsFilter + "'";

                    searchQuery.Search = searchFieldsFilter;
                    searchQuery.SearchFields = searchfields;
                });

                // A total of -1 marks that no page has been fetched yet. The first response
                // replaces it with the server's count.
                var pageSize = 200;
                var skip = 0;
                var total = -1;
                var results = new BlockingCollection<Ticket>();

                // Runs once per result item, possibly on several threads at once, and
                // BlockingCollection accepts these concurrent adds. Each item's references are
                // translated and waited for synchronously before the item is converted to a
                // Ticket.
                Action<ServiceRequestItemDto> processSearchResult = serviceRequestItem =>
                {
                    if (request.CancellationTokenSource.Token.IsCancellationRequested)
                    {
                        request.CancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }

                    var resolveReferencesTask = ReferenceTranslator.TranslateReferences(serviceRequestItem);
                    resolveReferencesTask.ConfigureAwait(false);
                    resolveReferencesTask.Wait();
                    var ticket = serviceRequestItem.FromDto();
                    results.TryAdd(ticket);
                };

                // With a reported count of 450, requests go out with skip 0, 200 and 400. Skip
                // then reaches 450 and the loop ends.
                while (total == -1 || skip < total)
                {
                    if (request.CancellationTokenSource.Token.IsCancellationRequested)
                    {
                        request.CancellationTokenSource.Token.ThrowIfCancellationRequested(); // Throwing this exception causes the calling cancellation token to be observed as if the task had been canceled.
                    }

                    searchQuery.Skip = skip;
                    searchQuery.Top = pageSize;

                    var searchResult = await client.PostAsync<SearchQuery, AzureSearchQueryResult<ServiceRequestItemDto>>("TicketSearchRequest", searchQuery).ConfigureAwait(false);

                    if (total == -1)
                    {
                        // A response without a count sets total to 0, so the loop ends after this
                        // first page.
                        total = searchResult.Odata_Count ?? 0;
                    }

                    var serviceRequests = searchResult.Results.Select(r => r.Document);

                    // A page's items are processed in parallel, so tickets in results need not
                    // follow the search's createdDate order. Skip grows only after the whole page
                    // is done, by the number of items actually returned.
                    await Task.Run(() =>
                    {
                        Parallel.ForEach(serviceRequests, processSearchResult);
                        skip += searchResult.Results.Count();
                    });

                    if (request.CancellationTokenSource.Token.IsCancellationRequested)
                    {
                        request.CancellationTokenSource.Token.ThrowIfCancellationRequested(); // Throwing this exception causes the calling cancellation token to be observed as if the task had been canceled.
                    }
                }

                return results;
            }
        }

        #endregion
    }
}
