/*
 * Declares the asynchronous contract that client code uses for reference data, centres, users,
 * time off, customers, bookings, sales, billing and business rules. Five properties carry caller
 * state (type label, reference translator, auth token, user, network flag), and every method
 * returns a Task or Task<T>. Many reads have a matching write that takes the same element type:
 * GetCountries returns IEnumerable<Country> and UpdateAllCountries accepts one. Overloads are
 * common, so the number and types of arguments decide which member runs.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Code that depends on this interface rather than on a concrete class can swap in any
    /// implementation. None of these members fixes a call order. Whether data is cached or fetched
    /// is left to the implementation.
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// This is the only property without a setter here, so callers can read the type label but
        /// cannot change it through this interface.
        /// </summary>
        string ApiType { get; }

        /// <summary>
        /// The translator, token, user and network flag are all settable. Code holding this
        /// interface can replace them between calls, and later calls on the same instance may see
        /// the new values.
        /// </summary>
        IReferenceTranslator ReferenceTranslator { get; set; }

        string AuthToken { get; set; }

        UserInfo User { get; set; }

        bool NetworkAvailable { get; set; }
        /// <summary>
        /// This returns its answer as a Task&lt;bool&gt;. Nothing in the contract links it to the
        /// settable NetworkAvailable flag above, so a caller that wants the flag to match must
        /// assign it itself.
        /// </summary>
        Task<bool> CheckIfActiveConnectionExists();

        Task InitializeAsync();

        Task<UserInfo> GetLocalUser();

        Task CreateOrUpdateInitialTables();

        Task<IEnumerable<Country>> GetCountries();

        Task UpdateAllCountries(IEnumerable<Country> countries);

        Task<IEnumerable<LanguageDto>> GetLanguages();

        Task UpdateLanguages(IEnumerable<LanguageDto> languages);

        /// <summary>
        /// Both filters are plain strings, with no optional defaults, so every caller must pass a
        /// country and a type, even if the value is null.
        /// </summary>
        Task<IEnumerable<AbsenceTypeSet>> GetAbsenceTypeSets(string country, string type);

        Task<IEnumerable<AbsenceReason>> GetAbsenceReasons();

        Task UpdateAbsenceReasons(IEnumerable<AbsenceReason> absenceReasons);

        Task<IEnumerable<Holiday>> GetPublicHolidays(string scheduleCode);

        Task<IEnumerable<PublicKeyValuePair>> GetReferenceValues(string type);

        /// <summary>
        /// The type string is the same key GetReferenceValues takes, so a get and update pair for
        /// one set of values should pass the same type.
        /// </summary>
        Task UpdateReferenceValues(string type, IEnumerable<PublicKeyValuePair> values);

        Task<IEnumerable<Currency>> GetCurrencies();

        Task<Currency> GetCurrencyById(string id);

        Task UpdateCurrencies(IEnumerable<Currency> currencies);

        Task<IEnumerable<ServiceCategory>> GetCatalogueCategories(string locationNumber);

        /// <summary>
        /// Both filters are optional: a null isOneOff or productTypeId leaves that filter out of
        /// the call, so omitting both asks for the whole catalogue of the location.
        /// </summary>
        Task<IEnumerable<ServiceItem>> GetCatalogueServices(string locationNumber, bool? isOneOff = null, string productTypeId = null);

        /// <summary>
        /// Because of params, callers may pass ids one by one, as an int array, or not at all. With
        /// no arguments the method receives an empty array, not null.
        /// </summary>
        Task<IEnumerable<ServiceItem>> GetServices(params int[] serviceIds);

        Task<IEnumerable<MembershipType>> GetMembershipTypes();

        Task UpdateMembershipTypes(IEnumerable<MembershipType> membershipTypes);

        Task<MembershipRegion> GetMembershipRegionById(string regionId);

        Task<MembershipType> GetMembershipTypeById(string membershipTypeId);

        Task UpdateMembershipRegion(MembershipRegion membershipRegion);

        Task UpdateMembershipType(MembershipType membershipType);

        Task<IEnumerable<CountyStateProvinceDto>> GetCountyStateProvinces(string id);

        Task<IEnumerable<JobRoleDto>> GetJobRoles();

        Task UpdateJobRoles(IEnumerable<JobRoleDto> jobRoles);

        Task<IEnumerable<BrandStaticReferenceDto>> GetBrands();

        Task UpdateBrands(IEnumerable<BrandStaticReferenceDto> brands);

        Task UpdateBrandOptions(BrandOptionDto brandOption);

        Task<CorporateVentureStaticReferenceDto> GetCorporateVentureById(string id);

        Task UpdateCorporateVentures(IEnumerable<CorporateVentureStaticReferenceDto> corporateVentures);

        Task<IEnumerable<CustomerTypeDto>> GetCustomerTypes();

        Task UpdateCustomerTypes(IEnumerable<CustomerTypeDto> customerTypes);

        Task<ElectronicInvoicingDetailsDto> GetElectronicInvoicingDetailsByCountry(string countryId);

        Task<IEnumerable<ProductTypeStaticReference>> GetProductTypes();

        Task UpdateProductTypes(IEnumerable<ProductTypeStaticReference> productTypes);

        Task UpdateProductTypeOptions(ProductTypeOption productTypeOption);

        Task<CurrencyDecimalPrecision> GetDecimalPrecisionById(string currencyId);

        Task<IEnumerable<TerminationReason>> GetTerminationReasons(int productTypeId, bool isFullCancellation, bool isCustomer);

        Task<IEnumerable<CreditReasonDto>> GetCreditReasons();

        Task<OpsRoleDto> GetOpsRoleById(string id);

        Task UpdateOpsRole(OpsRoleDto opsRole);

        Task<IEnumerable<DocumentType>> GetDocumentTypes();

        Task UpdateDocumentTypes(IEnumerable<DocumentType> documentTypes);

        Task<IEnumerable<Location>> GetCentreLocations();
        /// <summary>
        /// This overload and the next two take a centre id as a string.
        /// GetContactInfoForLocationById instead takes an int location number plus a string contact
        /// id.
        /// </summary>
        Task<Location> GetCentreLocation(string centreId);
        Task<Contact> GetContactInfoForLocationById(int locationNumber, string contactId);
        Task<Location> GetCentreLocationExtended(string centreId);

        /// <summary>
        /// This differs from the parameterless GetCentreLocations only by the name argument. A call
        /// with one string argument resolves here.
        /// </summary>
        Task<IEnumerable<Location>> GetCentreLocations(string name);
        Task<IEnumerable<int>> GetAssociatedCorpVentureIds(int corpVentureId);
        Task<IEnumerable<Location>> GetAssociatedOpsCentresByVentureId(int corpVentureId, string countryIsoCode);
        Task<IEnumerable<Location>> GetAssociatedOpsCentres(Location centre);

        /// <summary>
        /// Results are shaped by the order key, the country codes, the user position and the
        /// Continuation value the caller passes in.
        /// </summary>
        Task<IEnumerable<Location>> SearchCentres(string searchTerm, string orderBy, IEnumerable<string> countryIsoCodes, Position userPosition, Continuation continuation);
        /// <summary>
        /// This replaces the country-code filter of SearchCentres with explicit int location
        /// numbers and adds a bypassLocations flag. It takes six arguments, with no defaults.
        /// </summary>
        Task<IEnumerable<Location>> SearchCentersAdvanced(IEnumerable<int> locationNumbers, string searchTerm, string orderBy, Position userPosition, Continuation continuation, bool bypassLocations);
        Task UpdateAllCentreLocation(IEnumerable<Location> userCentres);

        Task UpdateCentreLocation(Location centre);
        Task SaveCentreWithOpsCentres(Location centre);
        Task<IEnumerable<LocationOpeningHours>> GetCentreLocationOpeningHours(string centreId);
        Task UpdateCentreLocationOpeningHours(IEnumerable<LocationOpeningHours> openingHours);

        Task<EmployeeDetails> GetInternalUser();
        Task<UserInfo> GetUserByEmail(string email);
        Task<IEnumerable<EmployeeDetails>> GetUserTeam();
        Task UpdateUserTeam(IEnumerable<EmployeeDetails> teamMembers);
        Task<IEnumerable<InternalUser>> GetInternalUsers(string emailAddress);
        Task<IEnumerable<UserGroup>> GetUserGroups(string userId);
        Task<IEnumerable<ServiceRequest>> SearchServiceRequestsCatalogue(string serviceRequestTypeName, string serviceRequestSource);
        Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id);
        /// <summary>
        /// This overload adds a source argument. A call with one string resolves to the single-id
        /// version above.
        /// </summary>
        Task<ServiceRequest> GetServiceRequestsCatalogueItem(string id, string source);
        Task<IEnumerable<Ticket>> SearchServiceRequests(OperationsSearchServiceRequest request);
        Task UpdateServiceRequestsCatalogues(IEnumerable<ServiceRequest> catalogues);
        Task<string> CreateServiceRequest(ServiceRequest serviceRequest);

        /// <summary>
        /// The request data is an untyped List&lt;object&gt;, so the compiler cannot check the
        /// shape of its items. The result is only a bool.
        /// </summary>
        Task<bool> CreateCrmServiceRequest(List<object> requestData);
        /// <summary>
        /// The return type is object, so callers must cast or inspect the result themselves.
        /// </summary>
        Task<object> PostEmployeeExpenseInquiry(EmployeeExpenseInquiry employeeExpenseInquiry, List<FileModel> files);
        Task<byte[]> GetServiceRequestAttachment(string relativePathToAttachment);
        Task<AccountDto> GetAccountExtended(string id);
        Task<Account> CreateAccount(Account account);
        Task<AccountDto> UpdateAccount(AccountDto account);
        /// <summary>
        /// This differs from UpdateAccount only by the CancellationToken, which lets callers cancel
        /// the request.
        /// </summary>
        Task<AccountDto> UpdateAccountAsync(AccountDto account,CancellationToken cancellationToken);
        Task<Contact> CreateContact(Contact contact);
        Task<string> AddContactToExistingAccount(string accountId, Contact contact, CancellationToken cancellationToken);
        Task<bool> UpdateContactToExistingAccount(Contact contact, CancellationToken cancellationToken);

        /// <summary>
        /// In this overload name comes first and is followed by country code and account type. In
        /// the two-argument overload below, location number comes first and name second. Swapping
        /// the argument count also moves the name's position.
        /// </summary>
        Task<IEnumerable<Account>> GetCustomerAccounts(string name, string countryCode, string accountType);
        Task<IEnumerable<Account>> GetCustomerAccounts(string locationNumber, string name);

        Task<Contact> GetContact(string id);

        Task<Contact> GetContactExtended(string id);

        Task<Contact> GetContactByTitanId(string id);

        Task<Account> GetAccount(string id);

        Task<AccountNoteDto> GetAccountNote(string id);

        Task<IEnumerable<CustomerSearchResult>> SearchCustomers(string searchText, CustomerSearchParams customerSearchParams);

        Task<IEnumerable<CustomerSearchResult>> SearchAccounts(string searchText, CustomerSearchParams customerSearchParams);

        Task<IEnumerable<MembershipDto>> GetContactMemberships(string contactId);
        Task<string> CreateAccountWithContact(AccountWithContact accountWithContact, CancellationToken cancellationToken);

        Task<IEnumerable<Account>> GetAccountsForContact(string contactId);

        Task<IEnumerable<MembershipDto>> GetMembershipsByContactId(string contactId);

        Task<AccountDto> GetAccountByTitanCompanyId(string companyId);
        /// <summary>
        /// The input is a List&lt;long&gt; of ids, and the result is a Dictionary keyed by long
        /// with string values.
        /// </summary>
        Task<Dictionary<long, string>> GetAccountsNamesByTitanId(List<long> titanIds);

        Task<IEnumerable<Contact>> GetContactsByAcccountId(string accountId);

        /// <summary>
        /// Together with SetLocalNotSyncedData and DeleteSyncedRow, this is the read, store and
        /// remove trio for OfflineSynchronization records.
        /// </summary>
        Task<IEnumerable<OfflineSynchronization>> GetLocalNotSyncedData();
        Task SetLocalNotSyncedData(OfflineSynchronization offlineSynchronization);
        Task DeleteSyncedRow(OfflineSynchronization offlineSynchronization);

        /// <summary>
        /// This overload picks entitlements by a reference date and two year counts. The next
        /// overload picks them by employee id.
        /// </summary>
        Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(DateTime date, int previousYearsCount, int nextYearsCount);
        Task<IEnumerable<EmployeeTimeOffSummary>> GetEntitlements(string employeeId);

        Task<EmployeeTimeOffSummary> GetEmployeeTimeOffSummary(int year);
        Task<IEnumerable<EmployeeTimeOffSummary>> UpdateEntitlements(IEnumerable<EmployeeTimeOffSummary> entitlements);
        Task<EmployeeTimeOffSummary> UpdateEmployeeTimeOffSummary(EmployeeTimeOffSummary summary);

        Task<ICalendar> CreateCalendar();

        /// <summary>
        /// An omitted date arrives as null.
        /// </summary>
        Task<IEnumerable<EmployeeDayStatus>> GetDayStatusEntries(DateTime? date = null);
        Task<EmployeeDayStatus> GetEmployeeStatus(DateTime? date);
        Task<EmployeeDayStatus> RegisterEmployeeStatus(EmployeeDayStatus status);
        Task<EmployeeDayStatus> UpdateEmployeeStatus(EmployeeDayStatus status);
        /// <summary>
        /// For a nullable DateTime, default is null, so omitting the date here behaves the same as
        /// omitting it in GetDayStatusEntries.
        /// </summary>
        Task<IEnumerable<EmployeeDayStatus>> GetTeamDayStatusEntries(string managerId, DateTime? date = default);
        Task<IEnumerable<EmployeeStatus>> GetUserTeamStatus(DateTime? date);
        Task UpdateUserTeamStatus(IEnumerable<EmployeeStatus> teamStatus);

        Task<EmployeePosition> RegisterEmployeePosition(EmployeePosition employeePosition);
        Task RemoveEmployeePosition(EmployeePosition employeePosition);

        Task<IEnumerable<Holiday>> GetUserPublicHolidays();
        Task UpdateUserPublicHolidays(IEnumerable<Holiday> holidays);

        Task<PinAssignmentDto> GetWorldKeyPin(string userId, string locationId);
        Task<PinAssignmentDto> RequestNewWorldKeyPin(string userId, string locationNumber);

        /// <summary>
        /// This overload takes a Continuation and returns IEnumerable. The next takes two nullable
        /// dates and returns a List. A single argument can only match this one.
        /// </summary>
        Task<IEnumerable<AbsenceRequest>> GetEmployeeAbsenceRequests(Continuation token);
        Task<List<AbsenceRequest>> GetEmployeeAbsenceRequests(DateTime? fromDate, DateTime? toDate);
        Task<IEnumerable<AbsenceRequest>> GetAbsenceRequestsForDay(DateTime date);
        Task<IEnumerable<AbsenceRequestDay>> GetAbsenceRequestDays(string absenceRequestId);
        Task<AbsenceRequest> RegisterEmployeeTimeOff(AbsenceRequest request);
        Task UpdateAllUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests);
        Task<IEnumerable<AbsenceRequest>> UpdateUserAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests);
        /// <summary>
        /// The request id is passed separately from the request object, so the two can differ.
        /// Callers should pass the id of the request being updated.
        /// </summary>
        Task UpdateAbsenceRequest(AbsenceRequest request, string requestId);

        Task RemoveAbsenceRequest(AbsenceRequest request);

        Task<List<AbsenceRequest>> GetTeamAbsenceRequests(DateTime? dateTime);
        Task UpdateTeamAbsenceRequests(List<AbsenceRequest> userAbsenceRequests);
        /// <summary>
        /// Callers that leave out the last two arguments pass productTypeId -1 and includeBooked
        /// true.
        /// </summary>
        Task<IEnumerable<InventoryDto>> GetCentreInventories(string centreNumber, DateTime fromDate, DateTime toDate, int productTypeId = -1, bool includeBooked = true);
        /// <summary>
        /// This takes an int array of product type ids that defaults to null, where
        /// GetCentreInventories takes a single int.
        /// </summary>
        Task<IEnumerable<InventoryDto>> GetAllCentreInventories(string centreNumber, DateTime fromDate, DateTime toDate, int[] productTypeIds = null);

        Task<InventoryDto> GetInventory(int inventoryId);
        /// <summary>
        /// The period is a from and to pair of DateTime values, plus an int page depth.
        /// </summary>
        Task<InventoryDto> GetParkingInventory(string locationNumber, DateTime from, DateTime to, int pageDepth);
        /// <summary>
        /// This is keyed by account id and an int category id, with a Continuation token passed in
        /// by the caller.
        /// </summary>
        Task<IEnumerable<EFile>> GetCompanyEfiles(string accountId, int categoryId, Continuation token);
        Task<EFile> GetEfile(string id);

        /// <summary>
        /// Deleting needs the id plus a timestamp string. The outcome comes back as a bool rather
        /// than an exception-only signal.
        /// </summary>
        Task<bool> DeleteEfile(string id, string timestamp);

        Task UpdateCompanyEfiles(IEnumerable<EFile> companyEfiles);

        Task<bool> SaveEfile(EFileDocument eFileDocument);
        /// <summary>
        /// Instead of the file content, this returns an EfileDownloadToken.
        /// </summary>
        Task<EfileDownloadToken> GetEfileDownloadLink(string id);

        Task<PhoneValidationResponse> ValidatePhoneNumber(PhoneValidationRequest phoneValidationRequest);

        Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId);

        /// <summary>
        /// This is the same as the overload above with an extra accountId, so three strings select
        /// this one and two select the other.
        /// </summary>
        Task<IEnumerable<BookingDto>> SearchCustomerBookings(string locationNumber, string contactId, string accountId);

        Task<IEnumerable<BookingDto>> GetExtendedShortStayBookings(string locationNumber, ProductTypeStaticReference productType);

        Task<bool> BookingCheckIn(string bookingId, BookingCheckinDto booking, CancellationToken cancellationToken);

        /// <summary>
        /// Check-out takes one command object and returns a string, while BookingCheckIn takes an
        /// id plus a DTO and returns a bool.
        /// </summary>
        Task<string> BookingCheckOut(BookingCheckoutCommand checkoutCommand, CancellationToken cancellationToken);

        /// <summary>
        /// The end time is passed as separate int hour and minute values, not as a DateTime. The
        /// telephone extensions go in as a string sequence.
        /// </summary>
        Task<BookingCheckoutAdditionalFeesDto> GetCheckoutAdditionalFees(string bookingId, int endHour, int endMinute,
            IEnumerable<string> telephoneExtensions, CancellationToken cancellationToken);

        Task<IEnumerable<BusinessLoungeVisitDto>> GetLoungeVisits(string locationNumber);
        Task<BusinessLoungePrice> GetBusinessLoungePrice(string locationNumber);
        /// <summary>
        /// Lounge check-in returns a string and lounge check-out returns a bool. Both accept a
        /// CancellationToken.
        /// </summary>
        Task<string> BusinessLoungeBookingCheckIn(BookingCheckinDto booking, CancellationToken cancellationToken);
        Task<bool> BusinessLoungeCheckOut(BusinessLoungeVisit businessLoungeVisit, CancellationToken cancellationToken);

        Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate);
        /// <summary>
        /// This is the same as the four-argument overload with an added BookingStatus array, which
        /// narrows the statuses requested.
        /// </summary>
        Task<IEnumerable<BookingDto>> SearchBookings(string locationNumber, ProductTypeStaticReference productType, DateTime startDate, DateTime endDate, BookingStatus[] saleStastuses);
        /// <summary>
        /// This takes a centre number and two dates, with no product type. The next overload adds
        /// the product type as an int id, where the overloads above take a
        /// ProductTypeStaticReference object.
        /// </summary>
        Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate);
        Task<IEnumerable<BookingDto>> SearchBookings(string centreNumber, DateTime fromDate, DateTime toDate, int productTypeId);
        /// <summary>
        /// Here the accountId comes first and the locationNumber second, the reverse of the order
        /// in SearchCustomerBookings. Both are strings, so the compiler will not catch them being
        /// swapped.
        /// </summary>
        Task<IEnumerable<BookingDto>> SearchBookings(string accountId, string locationNumber);

        Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate);
        /// <summary>
        /// This takes an int array despite its singular parameter name. With two dates and no
        /// array, the call resolves to the overload above.
        /// </summary>
        Task<IEnumerable<BookingDto>> SearchAllBookings(string centreNumber, DateTime fromDate, DateTime toDate, int[] productTypeId);
        Task<BookingDto> GetBooking(string id);
        Task<Invitees> GetBookingInvitation(string bookingReference);

        Task<string> SaveComments(string bookingId, Notes notes, CancellationToken cancellationToken);
        /// <summary>
        /// Each later overload of GetServiceSales adds one parameter to the one before: nullable
        /// isRecurring, then bookingId, then startDate and serviceId. For example, passing five
        /// arguments selects the bookingId version.
        /// </summary>
        Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete);
        Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring);
        Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring, string bookingId);

        Task<IEnumerable<SaleItemDto>> GetServiceSales(string locationNumber, string accountId, bool isBillingComplete, bool? isRecurring, string bookingId,
            DateTime? startDate, string serviceId);

        Task<SaleItemPriceResponse> CalculateItemPrice(SaleItemPrice saleItem);
        /// <summary>
        /// isVolumeSales is a required bool, so callers must state it for every discount rule
        /// lookup.
        /// </summary>
        Task<BusinessRulesMetadataDto> GetServiceDiscountBusinessRule(string locationNumber, string accountId, string serviceId, DateTime startDate, DateTime endDate, bool isVolumeSales);
        /// <summary>
        /// Termination takes three steps on BookingTermination: prepare from a DTO, optionally
        /// attach files by id, then confirm. Each step accepts a CancellationToken.
        /// </summary>
        Task<BookingTermination> PrepareBookingTermination(BookingTerminationDto bookingTermination, CancellationToken token);
        Task<BookingTermination> AddAttachmentToTermination(string id, BookingTerminationAttachment attachment, CancellationToken token);
        Task<bool> ConfirmBookingTermination(BookingTermination termination, CancellationToken token);

        /// <summary>
        /// Only the first four arguments are required. The other five default to null, so a caller
        /// that needs only ruleType can name it, as in GetBusinessRule(loc, acc, svc, sale,
        /// ruleType: value), and leave the rest null.
        /// </summary>
        Task<BusinessRulesMetadataDto> GetBusinessRule(
          string locationNumber,
          string accountId,
          string serviceId,
          string serviceSaleId,
          string inventorySaleId = null,
          string productTypeId = null,
          string inventoryId = null,
          string ruleType = null,
          int[] invoiceLineItemIds = null);

        /// <summary>
        /// This and the three methods below return a BreTemplateDto. Each is driven by a different
        /// input: an agreement with an amend action, a contact, a log-task action, or a company.
        /// </summary>
        Task<BreTemplateDto> GetAmendAgreementBusinessRules(Agreement agreement,
                                                            AmendAgreementAction amendAgreementAction);
        Task<BreTemplateDto> GetContactBusinessRules(Contact contact, string locationNumber);
        Task<BreTemplateDto> GetLogTaskBusinessRules(LogTaskAction logTaskAction, string locationNumber, string accountId);

        Task<BreTemplateDto> GetCompanyBusinessRules(string locationNumber, string accountId);
        Task<SaleItemDto> GetSale(string id);
        /// <summary>
        /// The recurring flag comes before the sale item. AddSale returns a string, while
        /// AddVolumeSales returns only a bool for the whole batch.
        /// </summary>
        Task<string> AddSale(bool recurring, SaleItemDto saleItem, CancellationToken token);
        Task<string> UpdateSale(string saleItemId, SaleItemDto saleItem, CancellationToken token);
        Task<bool> AddVolumeSales(IEnumerable<SaleItemDto> saleItems, CancellationToken token);
        /// <summary>
        /// DeleteSale takes an int id, while GetSale and UpdateSale take string ids, so callers
        /// holding a string id must convert it first.
        /// </summary>
        Task<bool> DeleteSale(int id, CancellationToken token);
        Task<decimal> GetBookingPrice(string bookingReference);
        /// <summary>
        /// The parking sale is passed as a BookingDto, and the result is a JobStatus rather than
        /// the new record.
        /// </summary>
        Task<JobStatus> AddParkingInventory(BookingDto parkingSale, CancellationToken token);
        Task<IEnumerable<PriceListDto>> GetPriceList(string countryIsoCode, string productTypeId, string inventoryId);
        /// <summary>
        /// The breakdown is requested for a price id, a date range and a unit price supplied by the
        /// caller as a decimal.
        /// </summary>
        Task<PriceBreakdownDto> GetParkingPriceBreakdown(string priceId, DateTime startDate, DateTime endDate, decimal unitPrice);
        /// <summary>
        /// searchText defaults to null, so three arguments are enough.
        /// </summary>
        Task<IEnumerable<Invoice>> SearchInvoices(string locationNumber, string accountId, Continuation token, string searchText = null);
        Task<IEnumerable<LineItem>> GetLineItems(string invoiceId);
        Task SubmitCreditRequests(string invoiceId, IEnumerable<CreditRequest> creditRequests);
        Task<bool> SendPaymentManagementEmail(string contactId);
        Task<string> CreateOrder(OrderDto orderRequest);
        Task<OrderDto> GetOrderById(string orderId);
        Task<string> UpdateOrder(OrderDto orderRequest);
        /// <summary>
        /// The preview comes back as raw bytes for the order id, like GetServiceRequestAttachment.
        /// </summary>
        Task<byte[]> GetAgreementPreview(string orderId);
        /// <summary>
        /// This takes an array of booking ids and returns activities for all of them in one call.
        /// </summary>
        Task<IEnumerable<OrderActivityDto>> GetOrderActivities(string[] bookingIds);

        Task<FreeVisits> GetBusinessLoungeVisits(string contactId);

        Task<BusinessLoungeFreeVisitInfo> GetBusinessLoungeFreeVisitInfo(string contactId);

        Task<bool> AuthorizeNavigationItems();

        Task<IEnumerable<Module>> GetAuthorizedModules(string userId);

        Task UpdateAuthorizedModules(IEnumerable<Module> authorizedModules);

        Task<IEnumerable<RelatedCountry>> GetAllRelatedCountries();

        Task UpdateAllRelatedCountries(IEnumerable<RelatedCountry> relatedCountries);

        /// <summary>
        /// The caller supplies both the device platform and its current version as strings.
        /// </summary>
        Task<TeamHubVersionDto> GetVersionInformation(string devicePlatform, string currentVersion);
        Task<IEnumerable<TelemetryConfigurationItemDto>> GetAnalyticCustomEvents(string userId, string locationNumber);
        Task UpdateAnalyticCustomEvents(IEnumerable<TelemetryConfigurationItemDto> configurationItems);
        Task<bool> SendRenewalPriceEmailRequest(RenewalPriceEmailRequestDto renewalPriceEmailRequest);
        /// <summary>
        /// The new price is a decimal amount for the given booking id, and success comes back as a
        /// bool.
        /// </summary>
        Task<bool> UpdateBookingAutoRenewalPrice(string bookingId, decimal amount);
        Task<AgreementPriceResponseDto> CalculateAgreementPrice(AgreementPriceRequestDto agreementPriceRequest);
    }
}
