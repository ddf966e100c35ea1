/*
 * Reads centre locations, parking price breakdowns, business rule templates, booking terminations
 * and static reference data from remote services for the partial RemoteApiService. Each method
 * asks _apiFactory for a client built from the current AuthToken and a service name such as
 * "Sites", "Static", "Pricing", "BusinessRuleEngine", "Bookings" or "BusinessReferences". It then
 * builds a resource path and an optional Query, and returns the deserialized result. Several reads
 * run inside a telemetry tracker that is disposed when the call completes, and every Update method
 * throws NotSupportedException, so reference data is read-only through this class.
 * GetAbsenceReasons combines two other reads here: absence type sets for the user's country and
 * the "AbsenceRequestReason" reference values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Geolocation;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.RestClient.Models;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public partial class RemoteApiService : IApiService
    {
        /// <summary>
        /// Sends the contract dates and unit price as query values and returns the breakdown from
        /// the Pricing service without transforming it.
        /// </summary>
        public async Task<PriceBreakdownDto> GetParkingPriceBreakdown(string priceId, DateTime startDate, DateTime endDate, decimal unitPrice)
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetParkingPriceBreakdown"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Pricing");
                var query = new Query();
                // Dates use DateFormat with the invariant culture, so the text sent does not
                // depend on the device's regional settings.
                query["contractStartDate"] = startDate.ToString(DateFormat, CultureInfo.InvariantCulture);
                query["contractEndDate"] = endDate.ToString(DateFormat, CultureInfo.InvariantCulture);
                // The invariant culture keeps a dot as the decimal separator, so 12.50m goes out
                // as "12.50", never "12,50".
                query["price"] = unitPrice.ToString(CultureInfo.InvariantCulture);
                
                // priceId is interpolated into the endpoint unescaped, and the endpoint already
                // opens a query string ending in "&", the same pattern SearchCentres uses for
                // paging and coordinates.
                PriceBreakdownDto parkingPriceBreakdown = await client.GetAsync<PriceBreakdownDto>("", $"breakdown?Id={priceId}&", query).ConfigureAwait(false);
                return parkingPriceBreakdown;
            }
        }

        /// <summary>
        /// Fetches the rule templates that match the query and keeps only the first one; because T
        /// is a class, the result is null when the list is null or empty.
        /// </summary>
        private async Task<T> GetBusinessRules<T>(Query query) where T : class, IBusinessRuleEngineTemplate
        {
            using (TelemetryService.CreateTracker("RemoteApi", "GetBusinessRules"))
            {
                var client = _apiFactory.GetClient(AuthToken, "BusinessRuleEngine");
                var result = await client.GetListAsync<T>("ruletemplates", query).ConfigureAwait(false);
                return result?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads the termination DTO by id from the Bookings service and converts it with
        /// BookingTermination.FromDto.
        /// </summary>
        private async Task<BookingTermination> GetTermination(string id)
        {
            using (TelemetryService.CreateTracker("RemoteApi","GetTermination"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Bookings");
                var terminationResult = await client.GetAsync<BookingTerminationDto>("terminations", id).ConfigureAwait(false);
                return BookingTermination.FromDto(terminationResult);
            }
        }

        /// <summary>
        /// Passes no query, so every location is requested, in Extended mode.
        /// </summary>
        public async Task<IEnumerable<Location>> GetCentreLocations()
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            var locations = await client.GetListAsync<Location>("locations", null, mode: RequestMode.Extended).ConfigureAwait(false);
            return locations;
        }

        /// <summary>
        /// Filters locations by name and uses Normal mode, unlike the parameterless overload, which
        /// uses Extended.
        /// </summary>
        public async Task<IEnumerable<Location>> GetCentreLocations(string name)
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            var query = new Query { ["name"] = name };
            var locations = await client.GetListAsync<Location>("locations", query, mode: RequestMode.Normal).ConfigureAwait(false);
            return locations;
        }

        public async Task<Location> GetCentreLocation(string centreId)
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            var location = await client.GetAsync<Location>("locations", centreId).ConfigureAwait(false);
            // The null check covers a centre that was not returned; the nested Email object is
            // flattened into EmailAddress, which becomes null when Email is null.
            if (location != null)
            {
                location.EmailAddress = location.Email?.Email;
            }
            return location;
        }

        public async Task<Contact> GetContactInfoForLocationById(int locationNumber, string contactId)
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            // Contacts are addressed under the numeric location number in the path, with contactId
            // as the resource id.
            var contact = await client.GetAsync<Contact>($"locations/{locationNumber}/contacts", contactId).ConfigureAwait(false);
            return contact;
        }

        /// <summary>
        /// Same lookup and email flattening as GetCentreLocation, but requested in Extended mode;
        /// keep the two in step when changing the email mapping.
        /// </summary>
        public async Task<Location> GetCentreLocationExtended(string centreId)
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            var location = await client.GetAsync<Location>("locations", centreId, mode: RequestMode.Extended).ConfigureAwait(false);
            if (location != null)
            {
                location.EmailAddress = location.Email?.Email;
            }
            return location;
        }

        /// <summary>
        /// Loads the corporate venture from the Static service and returns only its associated ids,
        /// or null when no venture comes back.
        /// </summary>
        public async Task<IEnumerable<int>> GetAssociatedCorpVentureIds(int corpVentureId)
        {
            using (Telemetry.CreateTracker("RemoteApi", "GetAssociatedCorpVentureIds"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Static");
                var corpVenture = await client.GetAsync<CorporateVenture>("corporateVentures", corpVentureId.ToString()).ConfigureAwait(false);
                return corpVenture?.AssociatedCorpVentureIds;
            }
        }

        public async Task<IEnumerable<Location>> GetAssociatedOpsCentresByVentureId(int corpVentureId, string countryIsoCode)
        {
            using (Telemetry.CreateTracker("RemoteApi", "GetAssociatedOpsCentresByVentureId"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sites");
                // The venture is matched through the location's external reference: systemName and
                // identifier must both match, and only ops centres in the given country are
                // selected.
                var query = new Query
                {
                    ["countryISOCode"] = countryIsoCode,
                    ["isOpsCentre"] = "true",
                    ["externalReferenceInfo.systemName"] = "Titan/Centre/CorporateVentureId",
                    ["externalReferenceInfo.identifier"] = corpVentureId.ToString()
                };
                var locations = await client.GetListAsync<Location>("locations", query, mode: RequestMode.Info).ConfigureAwait(false);
                // ToList materializes the result once; a null result stays null.
                return locations?.ToList();
            }
        }

        /// <summary>
        /// Builds a GET search against locations/search, putting filters in the Query and paging
        /// and coordinates in the endpoint string.
        /// </summary>
        public async Task<IEnumerable<Location>> SearchCentres(string searchTerm, string orderBy, IEnumerable<string> countryIsoCodes, Position userPosition, Continuation continuation)//fullTextSearch
        {
            using (Telemetry.CreateTracker("RemoteApi", "SearchCentres"))
            {
                var client = _apiFactory.GetClient(AuthToken, "Sites");
                var query = new Query();
                // The country filter is added only for a non-null, non-empty list; for example,
                // ["GB","IE"] becomes "GB,IE".
                if (countryIsoCodes?.Any() ?? false)
                {
                    query["countryISOCode"] = string.Join(",", countryIsoCodes.Select(x => x));
                }

                // A "*" is always appended, so "lon" becomes "lon*" and a null term becomes "*".
                query["fullTextSearch"] = searchTerm + "*";
                query["orderBy"] = orderBy;
                query["isOpsCentre"] = "false";
                var searchFields = new List<LocationSearchField>
                {
                    LocationSearchField.AddressLine, LocationSearchField.AnalyticsCode, LocationSearchField.Email, LocationSearchField.LocationName, LocationSearchField.LocationNumber, LocationSearchField.Manager, LocationSearchField.TelephoneNumber, LocationSearchField.Address
                };

                // Enum names are joined with commas, giving
                // "AddressLine,AnalyticsCode,Email,LocationName,LocationNumber,Manager,TelephoneNumber,Address".
                query["searchFields"] = string.Join(",", searchFields.Select(x => x.ToString()));

                // Sends a closing-date cutoff 90 days before today, formatted with DateFormat in
                // the invariant culture.
                query["dateClosed"] = DateTime.Today.AddDays(-90).ToString(DateFormat, CultureInfo.InvariantCulture);
                var endpoint = "locations/search?";

                if (continuation != null)
                {
                    // A NextPage of 0 is sent as page 1, so NextPage 0 gives "page=1" and NextPage
                    // 3 gives "page=3".
                    var currentPage = continuation.NextPage != 0 ? continuation.NextPage.ToString() : "1";
                    endpoint += $"pageSize={continuation?.PageSize}&page={currentPage}&";
                }

                if (userPosition != null)
                {
                    // Coordinates are formatted with the invariant culture, like the dates and
                    // prices here.
                    endpoint += string.Format(CultureInfo.InvariantCulture, "latitude={0}&longitude={1}&", userPosition.Latitude, userPosition.Longitude);
                }

                // The continuation is also passed to the client alongside the paging already
                // written into the endpoint.
                return await client.GetListAsync<Location>(endpoint, query, mode: RequestMode.Normal, continuation: continuation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs the same search as SearchCentres, but as a POST with a LocationSearchQuery body; it
        /// adds a location-number filter and has no country filter.
        /// </summary>
        public async Task<IEnumerable<Location>> SearchCentersAdvanced(IEnumerable<int>locationNumbers, string searchTerm, string orderBy, Position userPosition, Continuation continuation, bool bypassLocations)//fullTextSearch
        {
            using (Telemetry.CreateTracker("RemoteApi", "SearchCentersAdvanced"))
            {
                var sParam = new LocationSearchQuery();
                sParam.LocationNumbers = locationNumbers;

                // Coordinates are copied only when a position is given, so otherwise Latitude and
                // Longitude keep their defaults.
                if (userPosition != null)
                {
                    sParam.Latitude = userPosition?.Latitude;
                    sParam.Longitude = userPosition?.Longitude;
                }

                if (continuation != null)
                {
                    // PageSize falls back to 0 when it is null, and the page follows the same rule
                    // as SearchCentres, where NextPage 0 becomes 1.
                    sParam.PageSize = continuation?.PageSize??0;
                    var currentPage = continuation.NextPage != 0 ? continuation.NextPage : 1;
                    sParam.Page = currentPage;
                }
                sParam.FullTextSearch = searchTerm + "*";
                sParam.OrderBy = orderBy;
                sParam.IsOpsCentre = false;
                var searchFields = new List<LocationSearchField>
                {
                    LocationSearchField.AddressLine, LocationSearchField.AnalyticsCode, LocationSearchField.Email, LocationSearchField.LocationName, LocationSearchField.LocationNumber, LocationSearchField.Manager, LocationSearchField.TelephoneNumber, LocationSearchField.Address
                };

                sParam.SearchFields = string.Join(",", searchFields.Select(x => x.ToString()));

                sParam.DateClosed = DateTime.Today.AddDays(-90).ToString(DateFormat, CultureInfo.InvariantCulture);
                var client = _apiFactory.GetClient(AuthToken, "Sites");
                // Unlike the GET search, no continuation is passed, so paging travels only in the
                // request body.
                return await client.PostAsync<LocationSearchQuery, IEnumerable<Location>>("locations/search", sParam).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The update methods are not async, so NotSupportedException is thrown at the moment of
        /// the call, before any task is returned or awaited.
        /// </summary>
        public Task UpdateAllCentreLocation(IEnumerable<Location> userCentres)
        {
            throw new NotSupportedException();
        }

        public Task UpdateCentreLocation(Location centre)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// centreId is concatenated into the path unescaped to address that centre's opening-hours
        /// collection.
        /// </summary>
        public async Task<IEnumerable<LocationOpeningHours>> GetCentreLocationOpeningHours(string centreId)
        {
            var client = _apiFactory.GetClient(AuthToken, "Sites");
            var openingHours = await client.GetListAsync<LocationOpeningHours>("locations/" + centreId + "/locationOpeningHours").ConfigureAwait(false);
            return openingHours;
        }

        public Task UpdateCentreLocationOpeningHours(IEnumerable<LocationOpeningHours> openingHours)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the client's task directly rather than awaiting it, as do the other non-async
        /// reads below.
        /// </summary>
        public Task<IEnumerable<Country>> GetCountries()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetListAsync<Country>("countries");
        }

        public Task UpdateAllCountries(IEnumerable<Country> countries)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<AbsenceTypeSet>> GetAbsenceTypeSets(string country, string type)
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            var query = new Query();
            query["absenceCodeSet"] = country;
            query["absenceCodeType"] = type;
            return client.GetListAsync<AbsenceTypeSet>("absencecode", query);
        }

        /// <summary>
        /// Passes an empty type, so absenceCodeType is sent as an empty value rather than omitted.
        /// </summary>
        public Task<IEnumerable<AbsenceTypeSet>> GetAbsenceTypeSets(string country)
        {
            return GetAbsenceTypeSets(country, string.Empty);
        }

        /// <summary>
        /// Runs the two reads one after the other: absence type sets for User.Country.Id, then the
        /// "AbsenceRequestReason" reference values. It then merges them with
        /// MergeAbsenceTypeSetsWithRequestReasouns.
        /// </summary>
        public async Task<IEnumerable<AbsenceReason>> GetAbsenceReasons()
        {
            var absenceTypeSets = await GetAbsenceTypeSets(User.Country.Id).ConfigureAwait(false);
            // GetReferenceValues substitutes an empty sequence for null, so the merge is given a
            // non-null reasons list.
            var absenceReasons = await GetReferenceValues("AbsenceRequestReason").ConfigureAwait(false);

            return absenceTypeSets.MergeAbsenceTypeSetsWithRequestReasouns(absenceReasons);
        }

        public Task UpdateAbsenceReasons(IEnumerable<AbsenceReason> absenceReasons)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null, empty or whitespace schedule code returns null without a request, so callers
        /// must handle null here rather than an empty list.
        /// </summary>
        public async Task<IEnumerable<Holiday>> GetPublicHolidays(string scheduleCode)
        {
            if (string.IsNullOrWhiteSpace(scheduleCode))
                return null;

            var client = _apiFactory.GetClient(AuthToken, "Static");
            var query = new Query();
            query["publicHolidaySchedule"] = scheduleCode;
            var holidaySchedule = await client.GetListAsync<PublicHolidaySchedule>("publicholiday", query).ConfigureAwait(false);
            // Each schedule is mapped with Holiday.FromDto lazily; a null response stays null.
            return holidaySchedule?.Select(Holiday.FromDto);
        }

        /// <summary>
        /// The type is used as the resource id under keyReferenceTypes, so "AbsenceRequestReason"
        /// requests keyReferenceTypes/AbsenceRequestReason.
        /// </summary>
        public async Task<IEnumerable<PublicKeyValuePair>> GetReferenceValues(string type)
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            var keyValueTypes = await client.GetAsync<IEnumerable<PublicKeyValuePair>>("keyReferenceTypes", type).ConfigureAwait(false);
            // A null response becomes an empty sequence, so this method never returns null.
            if (keyValueTypes == null)
                return Enumerable.Empty<PublicKeyValuePair>();
            return keyValueTypes;
        }

        public Task UpdateReferenceValues(string type, IEnumerable<PublicKeyValuePair> values)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<Currency>> GetCurrencies()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetListAsync<Currency>("currencies");
        }

        public Task<IEnumerable<LanguageDto>> GetLanguages()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetListAsync<LanguageDto>("languages");
        }

        public Task<IEnumerable<MembershipType>> GetMembershipTypes()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetListAsync<MembershipType>("membershipTypes");
        }

        public Task UpdateMembershipTypes(IEnumerable<MembershipType> membershipTypes)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<CountyStateProvinceDto>> GetCountyStateProvinces(string id)
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            // The country id is concatenated into the path, giving countries/{id}/states.
            return client.GetListAsync<CountyStateProvinceDto>($"countries/" + id + "/states");
        }

        public Task<IEnumerable<JobRoleDto>> GetJobRoles()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            // Job roles are read from the JobLevel key reference type as a list, the same resource
            // family as GetReferenceValues but with a different DTO.
            return client.GetListAsync<JobRoleDto>("keyReferenceTypes/JobLevel");
        }

        public Task UpdateJobRoles(IEnumerable<JobRoleDto> jobRoles)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<BrandStaticReferenceDto>> GetBrands()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            // Brands come from the Brand key reference type.
            return client.GetListAsync<BrandStaticReferenceDto>("keyReferenceTypes/Brand");
        }

        public Task UpdateBrands(IEnumerable<BrandStaticReferenceDto> brands)
        {
            throw new NotSupportedException();
        }

        public Task UpdateBrandOptions(BrandOptionDto brandOption)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the same corporateVentures resource as GetAssociatedCorpVentureIds, but returns
        /// the full static reference DTO instead of only the associated ids.
        /// </summary>
        public Task<CorporateVentureStaticReferenceDto> GetCorporateVentureById(string id)
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetAsync<CorporateVentureStaticReferenceDto>("corporateVentures", id);
        }

        public Task UpdateCorporateVentures(IEnumerable<CorporateVentureStaticReferenceDto> corporateVentures)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<CustomerTypeDto>> GetCustomerTypes()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetListAsync<CustomerTypeDto>("customertypes");
        }

        public Task UpdateCustomerTypes(IEnumerable<CustomerTypeDto> customerTypes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Electronic invoicing details come from the BusinessReferences service's fiscal-status
        /// resource, keyed by country id.
        /// </summary>
        public Task<ElectronicInvoicingDetailsDto> GetElectronicInvoicingDetailsByCountry(string countryId)
        {
            var client = _apiFactory.GetClient(AuthToken, "BusinessReferences");
            return client.GetAsync<ElectronicInvoicingDetailsDto>("fiscal-status", countryId);
        }

        public Task<IEnumerable<ProductTypeStaticReference>> GetProductTypes()
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            // Product types come from the ProductType key reference type.
            return client.GetListAsync<ProductTypeStaticReference>("keyReferenceTypes/ProductType");
        }

        public Task UpdateProductTypes(IEnumerable<ProductTypeStaticReference> productTypes)
        {
            throw new NotSupportedException();
        }

        public Task UpdateProductTypeOptions(ProductTypeOption productTypeOption)
        {
            throw new NotSupportedException();
        }

        public Task UpdateLanguages(IEnumerable<LanguageDto> languages)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads a single currency by id from the same currencies resource that GetCurrencies
        /// lists.
        /// </summary>
        public Task<Currency> GetCurrencyById(string id)
        {
            var client = _apiFactory.GetClient(AuthToken, "Static");
            return client.GetAsync<Currency>("currencies", id);
        }

        public Task UpdateCurrencies(IEnumerable<Currency> currencies)
        {
            throw new NotSupportedException();
        }
    }
}
