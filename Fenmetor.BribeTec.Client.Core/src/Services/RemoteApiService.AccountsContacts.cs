/*
 * Sends account, contact, membership and configuration requests through the clients that
 * `_apiFactory` returns for an area name ("Companies", "Memberships", "Configuration"), each built
 * with the current AuthToken. Reads go straight to GetAsync or GetListAsync, and many are wrapped
 * in a Telemetry tracker that marks a null result as a failed call while still returning that
 * null. Writes that answer with a JobStatus are followed by WaitForJobToComplete, so callers get
 * the finished job's result, correlated entity id or status instead of the job handle. Bulk name
 * lookup by Titan company id builds an advanced-search filter and pages through its results under
 * `_companiesPagingLock`, using GetCustomerSearchQueryResults to collect each page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.AzureSearch;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public partial class RemoteApiService : IApiService
    {
        /// <summary>
        /// Sends a PUT to the async account endpoint keyed by account.Id and gets a job back. It
        /// then waits for that job and returns the job's Result. The cancellation token reaches
        /// only the wait, not the PUT itself.
        /// </summary>
        public async Task<AccountDto> UpdateAccountAsync(AccountDto account, CancellationToken cancellationToken)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");

            var jobStatus = await protonClient.PutAsync<AccountDto, JobStatus<AccountDto>>($"async/accounts/{account.Id}", account).ConfigureAwait(false);

            // A null job status skips the wait, and the method then returns null. A null status
            // from the wait also ends as null.
            if (jobStatus != null)
            {
                jobStatus = await WaitForJobToComplete<AccountDto>("Companies", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
            }

            return jobStatus?.Result;
        }

        /// <summary>
        /// Plain POST with no job tracking: the caller gets whatever account object the service
        /// sends back.
        /// </summary>
        public async Task<Account> CreateAccount(Account account)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            var result = await protonClient.PostAsync<Account, Account>("accounts", account).ConfigureAwait(false);

            return result;
        }

        public async Task<Contact> CreateContact(Contact contact)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            var result = await protonClient.PostAsync<Contact, Contact>("contacts", contact).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Looks up a note by the account's external reference under the Titan company system name,
        /// not by the service's own account id. Null and empty ids both throw before any request is
        /// made.
        /// </summary>
        public async Task<AccountNoteDto> GetAccountNote(string id)
        {
            if (IdIsNotNull(id))
            {
                using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAccountNote)))
                {
                    var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                    var query = new Query
                    {
                        ["externalReferenceInfo.systemName"] = "Titan/Company/CompanyID",
                        ["externalReferenceInfo.identifier"] = id
                    };
                    var accountsNotes = await protonClient.GetAsync<AccountNoteDto>("accounts/notes", string.Empty, query).ConfigureAwait(false);
                    return accountsNotes;
                }
            }
            else
                throw new ArgumentNullException(nameof(id), "id must have a value");
        }

        /// <summary>
        /// Filters by country, name and type and asks for RequestMode.Info. The location-number
        /// overload below asks for RequestMode.Normal instead.
        /// </summary>
        public async Task<IEnumerable<Account>> GetCustomerAccounts(string name, string countryCode, string accountType)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            var query = new Query
            {
                ["countryISOCode"] = countryCode,
                ["name"] = name,
                ["accountType"] = accountType
            };
            return await protonClient.GetListAsync<Account>("accounts", query, RequestMode.Info).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Account>> GetCustomerAccounts(string locationNumber, string name)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            var query = new Query
            {
                ["locationNumbers"] = locationNumber,
                ["name"] = name
            };
            return await protonClient.GetListAsync<Account>("accounts", query, RequestMode.Normal).ConfigureAwait(false);
        }
        /// <summary>
        /// Lists the accounts linked to one contact, using the same "accounts" endpoint with a
        /// contactId filter.
        /// </summary>
        public async Task<IEnumerable<Account>> GetAccountsForContact(string contactId)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            var query = new Query
            {
                ["contactId"] = contactId
            };
            return await protonClient.GetListAsync<Account>("accounts", query, RequestMode.Normal).ConfigureAwait(false);
        }

       
        /// <summary>
        /// No null check here, so an empty or null list goes to the caller without marking the
        /// tracker as failed.
        /// </summary>
        public async Task<IEnumerable<Contact>> GetContactsByAcccountId(string accountId)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetContactsByAcccountId)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                return await protonClient.GetListAsync<Contact>($"accounts/{accountId}/contacts").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Null and empty ids throw ArgumentNullException before the tracker is created. A null
        /// reply is flagged on the tracker but still returned.
        /// </summary>
        public async Task<Contact> GetContact(string id)
        {
            if(string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id), "id must have a value");
            }
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetContact)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                var userDetails = await protonClient.GetAsync<Contact>("contacts", id, RequestMode.Extended).ConfigureAwait(false);
                if (userDetails == null)
                {
                    telemetry.SetStatusAndMessage(false, "Service did not return valid value");
                }
                return userDetails;
            }
        }

        /// <summary>
        /// Same flow as GetContact and also RequestMode.Extended, but it calls the GetAsync
        /// overload that takes an explicit null query.
        /// </summary>
        public async Task<Contact> GetContactExtended(string id)
        {
            if (IdIsNotNull(id))
            {
                using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetContactExtended)))
                {
                    var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                    var userDetails = await protonClient.GetAsync<Contact>("contacts", id, null, RequestMode.Extended).ConfigureAwait(false);
                    if (userDetails == null)
                    {
                        telemetry.SetStatusAndMessage(false, "Service did not return valid value");
                    }
                    return userDetails;
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(id), "id must have a value");
            }
        }

        /// <summary>
        /// The id is not validated. The contact list is filtered by its Titan contact reference,
        /// and the first match is returned, or null when the list is empty or null.
        /// </summary>
        public async Task<Contact> GetContactByTitanId(string id)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetContactByTitanId)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                var query = new Query
                {
                    ["externalReferenceInfo.systemName"] = "Titan/Contact/ContactID",
                    ["externalReferenceInfo.identifier"] = id
                };
                var result = await protonClient.GetListAsync<Contact>("contacts", query).ConfigureAwait(false);

                return result?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same validation and telemetry as GetContact, but it uses the GetAsync overload without a
        /// request mode.
        /// </summary>
        public async Task<Account> GetAccount(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id), "id must have a value");
            }
            using (var telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAccount)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                var account = await protonClient.GetAsync<Account>("accounts", id).ConfigureAwait(false);
                if (account == null)
                {
                    telemetry.SetStatusAndMessage(false, "Service did not return valid value");
                }
                return account;
            }
        }

        /// <summary>
        /// Search text goes into the query string escaped as URI data. An empty or null text
        /// sends no searchText parameter. Results come back ordered by descending score, and only
        /// the documents are returned.
        /// </summary>
        public async Task<IEnumerable<CustomerSearchResult>> SearchAccounts(string searchText, CustomerSearchParams customerSearchParams)
        {
            // For example, searchText "a b" gives the endpoint "advancedsearch?searchText=a%20b",
            // and a null or empty text gives plain "advancedsearch".
            var query = string.IsNullOrEmpty(searchText) ? string.Empty : $"?searchText={Uri.EscapeDataString(searchText)}";
            var endpoint = "advancedsearch" + query;

            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(SearchAccounts)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                // The fixed field list below replaces any Select value that ToDto produced, so
                // callers can't widen the returned columns.
                var searchDto = customerSearchParams.ToDto();

                var fieldsToSelect = new List<Field>
                {
                    Field.DocType, Field.AccountAddres1, Field.AccountCity, Field.AccountName, Field.AccountActive,
                    Field.AccountClosed, Field.AccountCustomer, Field.AccountIsTestAccount, Field.AccountPostBox,
                    Field.AccountZip, Field.ShippingZip, Field.BillingZip, Field.BillingState, Field.ShippingState
                };

                searchDto.Select = fieldsToSelect.Select(field => field.ToString());

                // Name ordering is added only when the caller gave none. The later score sort is
                // stable, so results with equal scores keep this server order.
                if (searchDto.OrderBy == null || !searchDto.OrderBy.Any())
                {
                    searchDto.OrderBy = new List<string>
                    {
                        Field.AccountName.ToString()
                    };
                }

                var result = await protonClient.PostAsync<SearchQuery, CustomerSearchQueryResult>(endpoint, searchDto).ConfigureAwait(false);
                // Result and Results are dereferenced without a null check.
                return result.Results.OrderByDescending(x => x.Score).Select(r => r.Document);
            }
        }

        /// <summary>
        /// Posts the combined account and contact, waits for the job, and returns the job's
        /// CorrelatedEntityId. It returns null when either the POST or the wait yields no status.
        /// </summary>
        public async Task<string> CreateAccountWithContact(AccountWithContact accountWithContact, CancellationToken cancellationToken)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");

            var jobStatus = await protonClient.PostAsync<AccountWithContact, JobStatus>("accountwithcontact", accountWithContact).ConfigureAwait(false);

            if (jobStatus != null)
            {
                jobStatus = await WaitForJobToComplete("Companies", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
            }

            return jobStatus?.CorrelatedEntityId;
        }

        /// <summary>
        /// Same job pattern as CreateAccountWithContact, posting a single contact under the given
        /// account's path.
        /// </summary>
        public async Task<string> AddContactToExistingAccount(string accountId, Contact contact, CancellationToken cancellationToken)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");

            var jobStatus = await protonClient.PostAsync<Contact, JobStatus>($"accounts/{accountId}/contact", contact).ConfigureAwait(false);

            if (jobStatus != null)
            {
                jobStatus = await WaitForJobToComplete("Companies", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
            }

            return jobStatus?.CorrelatedEntityId;
        }

        public async Task<bool> UpdateContactToExistingAccount(Contact contact, CancellationToken cancellationToken)
        {
            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");

            // The contact's own Id picks the async endpoint, so contact.Id must already be set.
            var jobStatus = await protonClient.PutAsync<Contact, JobStatus>("async/contacts/" + contact.Id, contact).ConfigureAwait(false);

            if (jobStatus != null)
            {
                jobStatus = await WaitForJobToComplete("Companies", jobStatus.JobId, cancellationToken).ConfigureAwait(false);
            }

            // Returns true only when the final job status is exactly "Completed". A null status or
            // any other status text gives false.
            return jobStatus != null && jobStatus.Status == "Completed";
        }

        /// <summary>
        /// Not async: the ArgumentNullException is thrown directly to the caller, not through a
        /// task. The using block ends as soon as the request task is handed back.
        /// </summary>
        public Task<IEnumerable<MembershipDto>> GetMembershipsByContactId(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
            {
                throw new ArgumentNullException(nameof(contactId), "contactId must have a value");
            }
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetMembershipsByContactId)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Memberships");
                return protonClient.GetListAsync<MembershipDto>($"contacts/{contactId}/memberships");
            }
        }

        /// <summary>
        /// Uses the same Titan company reference query as GetAccountNote, but against the account
        /// list, and returns the first match or null.
        /// </summary>
        public async Task<AccountDto> GetAccountByTitanCompanyId(string companyId)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAccountByTitanCompanyId)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
                var query = new Query
                {
                    ["externalReferenceInfo.systemName"] = "Titan/Company/CompanyID",
                    ["externalReferenceInfo.identifier"] = companyId
                };
                 var accounts = await protonClient.GetListAsync<AccountDto>("accounts", query).ConfigureAwait(false);

                return accounts?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Maps Titan company ids to account names through one advanced search. An empty id list
        /// returns an empty dictionary without touching the lock or the service.
        /// </summary>
        public async Task<Dictionary<long, string>> GetAccountsNamesByTitanId(List<long> titanIds)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAccountsNamesByTitanId)))
            {
                var retVal = new Dictionary<long, string>();
                if (!titanIds.Any())
                {
                    return retVal;
                }

                // For ids [5, 7, 5], Distinct gives the list
                // "Titan/Company/CompanyID=5,Titan/Company/CompanyID=7" inside search.in, while
                // PageSize stays 3 because it counts duplicates.
                var companySearchOptions = new CustomerSearchQuery()
                {
                    Page = 1,
                    PageSize = titanIds.Count,
                    Select = new List<string>() {
                        Field.IndexDocumentType.ToString(),
                        Field.AccountExternalReferences.ToString(),
                        Field.AccountName.ToString()
                    },
                    Filter = $"{Field.IndexDocumentType} eq 'Account' and {Field.AccountExternalReferences}/any(x: search.in(x, '{string.Join(",", titanIds.Distinct().Select(o => $"Titan/Company/CompanyID={o}"))}'))"
                };

                // Only one paged company search runs at a time through this lock. Release sits in
                // finally so a failed search does not leave it held.
                await _companiesPagingLock.WaitAsync();
                List<CustomerSearchResult> results;
                try
                {
                    results = await GetCustomerSearchQueryResults(companySearchOptions, new Continuation(titanIds.Count));
                }
                finally
                {
                    _companiesPagingLock.Release();
                }

                // Each result contributes only when it has a Titan company reference whose
                // identifier parses as a long. If two accounts share an id, the first one's name
                // is kept.
                foreach (var item in results)
                {
                    var identifier = item.AccountExternalReferences
                        .FirstOrDefault(x => x.SystemName.Equals("Titan/Company/CompanyID"))
                        ?.Identifier;

                    if (long.TryParse(identifier, out long titanId) && !retVal.ContainsKey(titanId))
                    {
                        retVal.Add(titanId, item.AccountName);
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Returns false for an empty string as well as for null.
        /// </summary>
        private static bool IdIsNotNull(string id)
        {
            return !string.IsNullOrEmpty(id);
        }


        /// <summary>
        /// Posts the same query repeatedly with one continuation object and gathers each page's
        /// documents. The loop ends only through the checks below, so it relies on PostAsync
        /// updating IsTokenUsed and Token on that object. ConfigureAwait(true) resumes on the
        /// captured context, unlike the other calls in this class.
        /// </summary>
        private async Task<List<CustomerSearchResult>> GetCustomerSearchQueryResults(
            CustomerSearchQuery query, Continuation continuationToken)
        {
            var hasMore = true;
            var localResults = new List<CustomerSearchResult>();

            var protonClient = _apiFactory.GetClient(AuthToken, "Companies");
            while (hasMore)
            {
                var result = await protonClient.PostAsync<CustomerSearchQuery, CustomerSearchQueryResult>("advancedsearch", query, continuationToken, CancellationToken.None).ConfigureAwait(true);

                // Stops after this page when the continuation was not used, has no token, or the
                // page came back null.
                if (!continuationToken.IsTokenUsed || string.IsNullOrEmpty(continuationToken.Token) || result == null)
                {
                    hasMore = false;
                }

                // A null page adds nothing, and the check above has already ended the loop.
                if (result != null)
                {
                    localResults.AddRange(result.Results.Select(r => r.Document));
                }
            }

            return localResults;
        }

        #region To Be deleted

        /// <summary>
        /// Sets UserId on each returned module, since the modules come back without it. A null list
        /// is returned as is.
        /// </summary>
        public async Task<IEnumerable<Module>> GetAuthorizedModules(string userId)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAuthorizedModules)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Configuration");
                var authorizedModules = await protonClient.GetListAsync<Module>($"users/{userId}/accessModules").ConfigureAwait(false);
                if (authorizedModules != null)
                {
                    foreach (var module in authorizedModules)
                    {
                        module.UserId = userId;
                    }
                }
                return authorizedModules;
            }
        }
        /// <summary>
        /// Update is not available here: NotSupportedException is thrown directly, not through a
        /// faulted task.
        /// </summary>
        public Task UpdateAuthorizedModules(IEnumerable<Module> authorizedModules)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the full related-country list from the configuration area with no filter.
        /// </summary>
        public async Task<IEnumerable<RelatedCountry>> GetAllRelatedCountries()
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAllRelatedCountries)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Configuration");
                return await protonClient.GetListAsync<RelatedCountry>("relatedcountries").ConfigureAwait(false);
            }
        }

        public Task UpdateAllRelatedCountries(IEnumerable<RelatedCountry> relatedCountries)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only non-empty arguments become filters, so passing neither user nor location asks for
        /// every event item.
        /// </summary>
        public async Task<IEnumerable<TelemetryConfigurationItemDto>> GetAnalyticCustomEvents(string userId, string locationNumber)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetAnalyticCustomEvents)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Configuration");
                var query = new Query();
                if (!string.IsNullOrEmpty(userId))
                {
                    query["internalUserId"] = userId;
                }
                if (!string.IsNullOrEmpty(locationNumber))
                {
                    query["locationNumber"] = locationNumber;
                }
                return await protonClient.GetListAsync<TelemetryConfigurationItemDto>("analyticCustomEvents", query).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both values are sent even when null or empty, unlike GetAnalyticCustomEvents, which
        /// skips empty filters.
        /// </summary>
        public async Task<TeamHubVersionDto> GetVersionInformation(string devicePlatform, string currentVersion)
        {
            using (Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetVersionInformation)))
            {
                var protonClient = _apiFactory.GetClient(AuthToken, "Configuration");
                var query = new Query();
                query["applicationType"] = devicePlatform;
                query["version"] = currentVersion;           
                return await protonClient.GetAsync<TeamHubVersionDto>("version", string.Empty, query).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Throws NotSupportedException directly, like the other update methods in this region.
        /// </summary>
        public Task UpdateAnalyticCustomEvents(IEnumerable<TelemetryConfigurationItemDto> configurationItems)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
