/*
 * Serves catalogue, reference-data and employee lookups by getting a client from _apiFactory for a
 * named backend area ("Static", "Business", "InternalUsers" and others) with the current
 * AuthToken, then calling a relative endpoint on it. Most reads open a telemetry tracker for their
 * duration and return the client's result either as is or after filtering, DTO mapping or role
 * tagging. GetCatalogueServices calls GetServicePrices, so only services with a usable price reach
 * the caller. Update and local-sync members throw NotSupportedException, so callers must not send
 * writes or offline sync through this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.AzureSearch;
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Services;

public partial class RemoteApiService : IApiService
{
    public Task<MembershipRegion?> GetMembershipRegionById(string regionId)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetMembershipRegionById));
        return _apiFactory.GetClient(AuthToken, "Static").GetAsync<MembershipRegion>(
            "membershipRegions",
            regionId);
    }

    public Task<IEnumerable<ServiceCategory>?> GetCatalogueCategories(string locationNumber)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetCatalogueCategories));

        return _apiFactory.GetClient(AuthToken, "Business")
            .GetListAsync<ServiceCategory>($"locations/{locationNumber}/categories");
    }

    /// <summary>
    /// Builds the staff-facing service list in two passes: it fetches the location's services, then
    /// its available prices, and keeps a service only if a price links to it. Unlike the raw client
    /// call, it returns an empty sequence rather than null when either fetch yields nothing.
    /// </summary>
    public async Task<IEnumerable<ServiceItem>?> GetCatalogueServices(
        string locationNumber,
        bool? isOneOff = null,
        string? productTypeId = null)
    {
        IEnumerable<ServiceItem>? serviceItems;

        // The tracker covers only the services fetch, because GetServicePrices opens its own
        // tracker.
        using (Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetCatalogueServices)))
        {
            IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Business");
            serviceItems = await protonClient.GetListAsync<ServiceItem>($"locations/{locationNumber}/services");
        }

        if (serviceItems == null || !serviceItems.Any())
        {
            return Enumerable.Empty<ServiceItem>();
        }

        var servicePrices = await GetServicePrices(locationNumber, isOneOff, productTypeId);

        // This early return comes before the Id "970" rule below, so with no prices even that item
        // is dropped.
        if (servicePrices == null || !servicePrices.Any())
        {
            return Enumerable.Empty<ServiceItem>();
        }

        // A price qualifies when its ServiceId matches and it has a configuration with
        // ShowInStaffApps or is AvailableForDirectSale; null ProductConfigurations count as false
        // through the == true test. For example, services "1", "2" and "970" with one qualifying
        // price for "1" keep "1" and "970" and drop "2".
        var result = serviceItems.Where(item => servicePrices.Any(
                price => price.ServiceId == item.Id && (price.ProductConfigurations?.Any(
                              config => config.ShowInStaffApps) == true || price.AvailableForDirectSale)) ||
                         item.Id
                         ==
                         "970")
            .ToList();

        // A second pass removes system items, including "970" if it is flagged as one; a null
        // Options keeps the item.
        return result.Where(item => item.Options?.IsSystem != true).ToList();
    }

    public async Task<IEnumerable<ServiceItem>?> GetServices(params int[] serviceIds)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetServices));
        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "ServiceCatalog");

        var query = new Query();
        // An explicit null array sends no filter, while a call with no arguments gets an empty
        // array and sends serviceIds as an empty string. Ids (3, 7) become "3,7".
        if (serviceIds != null)
        {
            query["serviceIds"] = string.Join(",", serviceIds);
        }

        var services = await protonClient
            .GetListAsync<ServiceItem>("services", query)
            .ConfigureAwait(false);
        return services;
    }

    public async Task<IEnumerable<ServicePrice>?> GetServicePrices(
        string locationNumber,
        bool? isOneOff,
        string productTypeId)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetServicePrices));
        var query = new Query();
        if (isOneOff.HasValue)
        {
            // For example, true sends isOneOff=True.
            query["isOneOff"] = isOneOff.ToString();
        }

        // A null or empty productTypeId leaves out the filter, so prices for every product type
        // come back.
        if (!string.IsNullOrEmpty(productTypeId))
        {
            query["productTypeIds"] = productTypeId;
        }

        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Business");
        var prices = await protonClient
            .GetListAsync<ServicePrice>($"locations/{locationNumber}/servicePrices", query)
            .ConfigureAwait(false);
        // Unavailable prices are dropped on the client side, and a null reply stays null instead
        // of becoming an empty list.
        return prices?.Where(x => x.IsAvailable).ToList();
    }

    public Task<MembershipType?> GetMembershipTypeById(string membershipTypeId)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetMembershipTypeById));
        return _apiFactory.GetClient(AuthToken, "Static").GetAsync<MembershipType>(
            "membershipTypes",
            membershipTypeId);
    }

    /// <summary>
    /// An expression-bodied throw in a non-async method throws at the call itself, not through the
    /// returned task, so callers see the exception before any await.
    /// </summary>
    public Task UpdateMembershipRegion(MembershipRegion membershipRegion) =>
        throw new NotSupportedException();

    public Task UpdateMembershipType(MembershipType membershipType) =>
        throw new NotSupportedException();

    public async Task<CurrencyDecimalPrecision?> GetDecimalPrecisionById(string currencyId)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetDecimalPrecisionById));
        var query = new Query
        {
            ["currencyId"] = currencyId
        };

        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Static");

        var serverResult = await protonClient
            .GetListAsync<CurrencyDecimalPrecision>("countries", query)
            .ConfigureAwait(false);

        // Only the first match is used; an empty or null reply gives null.
        return serverResult?.FirstOrDefault();
    }

    public async Task<IEnumerable<CreditReasonDto>?> GetCreditReasons()
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetCreditReasons));
        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Static");

        return await protonClient
            .GetListAsync<CreditReasonDto>("creditReasons", null, RequestMode.Info)
            .ConfigureAwait(false);
    }

    public async Task<OpsRoleDto?> GetOpsRoleById(string id)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetOpsRoleById));
        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Static");
        return await protonClient.GetAsync<OpsRoleDto>(
                "opsroles",
                id,
                RequestMode.Info)
            .ConfigureAwait(false);
    }

    public Task UpdateOpsRole(OpsRoleDto opsRole) =>
        throw new NotSupportedException();

    public Task<IEnumerable<DocumentType>?> GetDocumentTypes() =>
        _apiFactory.GetClient(AuthToken, "Static")
            .GetListAsync<DocumentType>("keyReferenceTypes/DocumentCategory");

    public Task UpdateDocumentTypes(IEnumerable<DocumentType> documentTypes) =>
        throw new NotSupportedException();

    public Task<IEnumerable<OfflineSynchronization>?> GetLocalNotSyncedData() =>
        throw new NotSupportedException();

    public Task SetLocalNotSyncedData(OfflineSynchronization offlineSynchronization) =>
        throw new NotSupportedException();

    public Task DeleteSyncedRow(OfflineSynchronization offlineSynchronization) =>
        throw new NotSupportedException();

    public async Task<IEnumerable<TerminationReason>?> GetTerminationReasons(
        int productTypeId,
        bool isFullCancellation,
        bool isCustomer)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetTerminationReasons));
        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Static");

        // Every request carries these three parameters, and usedByFullCancelTerm goes out as
        // "True" or "False" through bool.ToString.
        var query = new Query
        {
            ["productTypeIds"] = productTypeId.ToString(), ["availInPos"] = "true",
            ["usedByFullCancelTerm"] = isFullCancellation.ToString()
        };

        // Exactly one extra filter is added, and full cancellation wins over isCustomer. For
        // example, (5, false, true) sends productTypeIds=5, availInPos=true,
        // usedByFullCancelTerm=False and usedByCustomer=True.
        if (isFullCancellation)
        {
            query["categoryId"] = "16";
        }
        else if (isCustomer)
        {
            query["usedByCustomer"] = isCustomer.ToString();
        }
        else
        {
            query["usedByFlexibleTerm"] = "true";
        }

        var terminationReasons = await protonClient.GetListAsync<TerminationReasonDto>(
                "terminationReasons",
                query)
            .ConfigureAwait(false);

        return terminationReasons?.Select(TerminationReason.FromDto).ToList();
    }

    public async Task<EmployeePosition?> RegisterEmployeePosition(EmployeePosition employeePosition)
    {
        // The Id is cleared on the caller's own object before posting, so the caller sees the
        // change too.
        employeePosition.Id = null;

        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Attendance");

        return await protonClient.PostAsync(
                "daily-status/coordinates/me",
                employeePosition)
            .ConfigureAwait(false);
    }

    public Task RemoveEmployeePosition(EmployeePosition employeePosition) =>
        throw new NotSupportedException();

    public async Task<EmployeeDetails?> GetInternalUser()
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetInternalUser));
        // The instance is created first, so if the call throws, the exception is recorded and this
        // empty object is returned; null comes back only when the service itself returns null.
        EmployeeDetails? employeeDetails = new EmployeeDetails();
        try
        {
            IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "InternalUsers");
            // The null-forgiving User access throws inside the try when User is null, and the
            // catch below then handles it.
            var entityEndpoint = $"internalUsers/{User!.EmployeeId}";
            employeeDetails = await protonClient
                .GetAsync<EmployeeDetails>(entityEndpoint)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            telemetry.SetException(ex);
        }

        if (employeeDetails == null)
        {
            telemetry.SetStatusAndMessage(false, "Service did not return valid value");
            return null;
        }

        return employeeDetails;
    }

    public async Task<IEnumerable<EmployeeDetails>?> GetUserTeam()
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetUserTeam));
        // As in GetInternalUser, a thrown call leaves this empty list in place, so the method then
        // returns an empty list rather than null.
        IEnumerable<EmployeeDetails>? employeeDetails = new List<EmployeeDetails>();
        try
        {
            IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "InternalUsers");
            var entityEndpoint = $"internalUsers/{User!.EmployeeId}/team";
            employeeDetails = await protonClient
                .GetListAsync<EmployeeDetails>(entityEndpoint, null, RequestMode.Normal)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            telemetry.SetException(ex);
        }

        if (employeeDetails == null)
        {
            telemetry.SetStatusAndMessage(false, "Service did not return valid value");
            return null;
        }

        var employeeDetailsList = employeeDetails.ToList();

        // Only entries whose Id equals string.Empty are removed; a null Id does not match and
        // stays.
        employeeDetailsList.RemoveAll(x => x.Id == string.Empty);

        foreach (EmployeeDetails employee in employeeDetailsList)
        {
            // The branch order sets priority: someone whose ManagerId is the current user is a
            // direct report even if they also match the manager test, and anyone matching neither
            // becomes a colleague.
            if (employee.ManagerId == User.EmployeeId)
            {
                employee.Role = "Direct Reports";
            }
            else if (employee.Id == User.ManagerId)
            {
                employee.Role = "Manager";
            }
            else
            {
                employee.Role = "Colleagues";
            }
        }

        return employeeDetailsList;
    }

    public Task UpdateUserTeam(IEnumerable<EmployeeDetails> teamMembers) =>
        throw new NotSupportedException();

    public async Task<IEnumerable<InternalUser>?> GetInternalUsers(string emailAddress)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetInternalUsers));

        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "InternalUsers");

        var query = new Query
        {
            ["email"] = emailAddress
        };

        var result = await protonClient
            .GetListAsync<InternalUserDto>(
                "internalUsers",
                query)
            .ConfigureAwait(false);

        // The projection is lazy, so FromDto runs again each time the caller enumerates the
        // result.
        return result?.Select(InternalUser.FromDto);
    }

    public async Task<UserInfo?> GetUserByEmail(string email)
    {
        using Tracker telemetry = Telemetry.CreateTracker(nameof(RemoteApi), nameof(GetUserByEmail));

        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Users");

        // The email goes straight into the path's query string instead of through a Query object,
        // so it is sent exactly as passed in.
        var result = await protonClient
            .GetAsync<UserInfo>($"users/email?email={email}")
            .ConfigureAwait(false);

        return result;
    }

    public async Task<PhoneValidationResponse?> ValidatePhoneNumber(PhoneValidationRequest phoneValidationRequest)
    {
        // No tracker is opened here, so phone validation calls leave no telemetry from this
        // method.
        IProtonClient protonClient = _apiFactory.GetClient(AuthToken, "Utilities");
        return await protonClient.PostAsync<PhoneValidationRequest, PhoneValidationResponse>(
            "phoneformat",
            phoneValidationRequest).ConfigureAwait(false);
    }
}
