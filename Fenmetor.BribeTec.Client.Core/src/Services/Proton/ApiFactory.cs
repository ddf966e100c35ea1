/*
 * Maps logical API names to Proton endpoint settings read from configuration, and hands out
 * ProtonClient instances for those names. The constructor builds a fixed table from name to
 * definition once. GetClient resolves a name through CreateClient, which joins the shared base
 * URL, the caller's token, the definition and the current user's employee id. Clients built with
 * the configured default timeout are cached per API name and token under a lock, so repeated calls
 * with the same pair share one instance. Any other timeout yields a new, uncached client on each
 * call.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;

namespace Fenmetor.BribeTec.Client.Core.Services.Proton;

/// <summary>
/// Stores API related info for Proton.
/// </summary>
public struct ApiDefinition
{
    /// <summary>
    /// Gets or sets the version number of the API, usually V1 or similar.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets the endpoint name or suffix of the API.
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the key for access of a Proton API.
    /// </summary>
    public string SubscriptionKey { get; set; }
}

/// <inheritdoc />
public class ApiFactory : IApiFactory
{
    /// <summary>
    /// Read on every GetClient and CreateClient call, not only in the constructor, so the default
    /// timeout and base URL reflect configuration at call time.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Only its User's EmployeeId is used, and it is read when a client is created; a null service
    /// or null User passes null to the client.
    /// </summary>
    private readonly IApiService _managerService;
    /// <summary>
    /// Cache keyed as "{apiName}_{accessToken}" that holds only clients created with the default
    /// timeout; nothing in this class removes entries.
    /// </summary>
    private readonly Dictionary<string, ProtonClient> _clients = new();
    /// <summary>
    /// Filled only by the constructor; CreateClient looks names up here with the default string
    /// comparer, which is case-sensitive.
    /// </summary>
    private readonly Dictionary<string, ApiDefinition> _apiDefinitions = new();
    /// <summary>
    /// Guards the check-then-add on _clients so two threads asking for the same key cannot both
    /// create and add a client, which would make Dictionary.Add throw.
    /// </summary>
    private readonly object _clientVerificationLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ApiFactory"/> class and sets up API definitions.
    /// </summary>
    /// <param name="configuration"><see cref="IConfiguration"/>.</param>
    /// <param name="managerService"><see cref="IApiService"/>.</param>
    public ApiFactory(IConfiguration configuration, IApiService managerService)
    {
        _configuration = configuration;
        _managerService = managerService;

        // Each Add throws ArgumentException on a duplicate name, so every key here must stay
        // unique or construction fails; values are read once, and later configuration changes do
        // not update these definitions.
        _apiDefinitions.Add("Attendance", new()
        {
            Endpoint = configuration.GetString("api.attendance.endpoint"),
            SubscriptionKey = configuration.GetString("api.attendance.sub_key"),
            Version = configuration.GetString("api.attendance.version")
        });

        // Shares the attendance endpoint and key with "Attendance" but sets no Version, so that
        // property stays null for clients built from this entry.
        _apiDefinitions.Add("EmployeeAttendance", new()
        {
            Endpoint = configuration.GetString("api.attendance.endpoint"),
            SubscriptionKey = configuration.GetString("api.attendance.sub_key"),
        });

        // Pairs the bookings endpoint and version with the sales subscription key; several entries
        // below likewise take another area's key.
        _apiDefinitions.Add("Bookings", new()
        {
            Endpoint = configuration.GetString("api.bookings.endpoint"),
            SubscriptionKey = configuration.GetString("api.sales.sub_key"),
            Version = configuration.GetString("api.bookings.version")
        });

        _apiDefinitions.Add("Sales", new()
        {
            Endpoint = configuration.GetString("api.sales.endpoint"),
            SubscriptionKey = configuration.GetString("api.sales.sub_key"),
            Version = configuration.GetString("api.sales.version")
        });

        _apiDefinitions.Add("Products", new()
        {
            Endpoint = configuration.GetString("api.products.endpoint"),
            SubscriptionKey = configuration.GetString("api.products.sub_key"),
            Version = configuration.GetString("api.products.version")
        });

        _apiDefinitions.Add("Companies", new()
        {
            Endpoint = configuration.GetString("api.companies.endpoint"),
            SubscriptionKey = configuration.GetString("api.companies.sub_key"),
            Version = configuration.GetString("api.companies.version")
        });

        _apiDefinitions.Add("Groups", new()
        {
            Endpoint = configuration.GetString("api.groups.endpoint"),
            SubscriptionKey = configuration.GetString("api.groups.sub_key"),
            Version = configuration.GetString("api.groups.version")
        });

        _apiDefinitions.Add("Inventories", new()
        {
            Endpoint = configuration.GetString("api.inventories.endpoint"),
            SubscriptionKey = configuration.GetString("api.assets.sub_key"),
            Version = configuration.GetString("api.inventories.version")
        });

        _apiDefinitions.Add("Operations", new ApiDefinition
        {
            Endpoint = configuration.GetString("api.operations.endpoint"),
            SubscriptionKey = configuration.GetString("api.operations.sub_key"),
            Version = configuration.GetString("api.operations.version")
        });

        _apiDefinitions.Add("Sites", new()
        {
            Endpoint = configuration.GetString("api.sites.endpoint"),
            SubscriptionKey = configuration.GetString("api.sites.sub_key"),
            Version = configuration.GetString("api.sites.version")
        });

        _apiDefinitions.Add("Static", new()
        {
            Endpoint = configuration.GetString("api.static.endpoint"),
            SubscriptionKey = configuration.GetString("api.static.sub_key"),
            Version = configuration.GetString("api.static.version")
        });

        // GetUserAsync in RestService requests its client under this name.
        _apiDefinitions.Add("InternalUsers", new()
        {
            Endpoint = configuration.GetString("api.users.endpoint"),
            SubscriptionKey = configuration.GetString("api.users.sub_key"),
            Version = configuration.GetString("api.users.version")
        });
        
        // Mirrors the InternalUsers endpoint and key but leaves Version null, the same pattern as
        // EmployeeAttendance.
        _apiDefinitions.Add("Users", new()
        {
            Endpoint = configuration.GetString("api.users.endpoint"),
            SubscriptionKey = configuration.GetString("api.users.sub_key"),
        });

        _apiDefinitions.Add("Utilities", new()
        {
            Endpoint = configuration.GetString("api.utilities.endpoint"),
            SubscriptionKey = configuration.GetString("api.utilities.sub_key"),
            Version = configuration.GetString("api.utilities.version")
        });

        _apiDefinitions.Add("Memberships", new()
        {
            Endpoint = configuration.GetString("api.memberships.endpoint"),
            SubscriptionKey = configuration.GetString("api.companies.sub_key"),
            Version = configuration.GetString("api.memberships.version")
        });

        _apiDefinitions.Add("Business", new()
        {
            Endpoint = configuration.GetString("api.business.endpoint"),
            SubscriptionKey = configuration.GetString("api.businessreferences.sub_key"),
            Version = configuration.GetString("api.business.version")
        });
        
        // Has no Version, while Business, Configuration, BusinessRuleEngine and ServiceCatalog
        // reuse this entry's subscription key with their own endpoints.
        _apiDefinitions.Add("BusinessReferences", new()
        {
            Endpoint = configuration.GetString("api.businessreferences.endpoint"),
            SubscriptionKey = configuration.GetString("api.businessreferences.sub_key"),
        });

        _apiDefinitions.Add("Customers", new()
        {
            Endpoint = configuration.GetString("api.customers.endpoint"),
            SubscriptionKey = configuration.GetString("api.finance.sub_key"),
            Version = configuration.GetString("api.customers.version")
        });

        // Uses its own nested endpoint setting but takes the version and key from the customers
        // and finance settings, the same as Customers.
        _apiDefinitions.Add("Orders", new()
        {
            Endpoint = configuration.GetString("api.customers.orders.endpoint"),
            SubscriptionKey = configuration.GetString("api.finance.sub_key"),
            Version = configuration.GetString("api.customers.version")
        });

        _apiDefinitions.Add("Configuration", new()
        {
            Endpoint = configuration.GetString("api.configuration.endpoint"),
            SubscriptionKey = configuration.GetString("api.businessreferences.sub_key"),
            Version = configuration.GetString("api.configuration.version")
        });

        _apiDefinitions.Add("BusinessRuleEngine", new()
        {
            Endpoint = configuration.GetString("api.businessrule.endpoint"),
            SubscriptionKey = configuration.GetString("api.businessreferences.sub_key"),
            Version = configuration.GetString("api.businessrule.version")
        });

        _apiDefinitions.Add("ServiceCatalog", new()
        {
            Endpoint = configuration.GetString("api.servicecatalogue.endpoint"),
            SubscriptionKey = configuration.GetString("api.businessreferences.sub_key"),
            Version = configuration.GetString("api.servicecatalogue.version")
        });

        _apiDefinitions.Add("Pricing", new()
        {
            Endpoint = configuration.GetString("api.pricing.endpoint"),
            SubscriptionKey = configuration.GetString("api.products.sub_key"),
            Version = configuration.GetString("api.pricing.version")
        });
        
        _apiDefinitions.Add("Invoices", new()
        {
            Endpoint = configuration.GetString("api.invoices.endpoint"),
            SubscriptionKey = configuration.GetString("api.finance.sub_key"),
            Version = configuration.GetString("api.invoices.version")
        });
        
        _apiDefinitions.Add("InventoryPricing", new()
        {
            Endpoint = configuration.GetString("api.inventorypricing.endpoint"),
            SubscriptionKey = configuration.GetString("api.products.sub_key"),
            Version = configuration.GetString("api.inventorypricing.version")
        });
        
        _apiDefinitions.Add("Admin", new()
        {
            Endpoint = configuration.GetString("api.admin.endpoint"),
            SubscriptionKey = configuration.GetString("api.admin.sub_key"),
            Version = configuration.GetString("api.admin.version")
        });
        _apiDefinitions.Add("Efiles", new()
        {
            Endpoint = configuration.GetString("api.efiles.endpoint"),
            SubscriptionKey = configuration.GetString("api.efiles.sub_key"),
            Version = configuration.GetString("api.efiles.version")
        });
    }

    /// <summary>
    /// Gets an instance of <see cref="ProtonClient"/> for the passed in values.
    /// </summary>
    /// <param name="accessToken">The user's access token.</param>
    /// <param name="apiName">The name of the API.</param>
    /// <remarks>
    /// User cannot be null, the request will be sent without the proper headers needed for APIs
    /// such as Attendance.
    /// </remarks>
    public IProtonClient GetClient(string accessToken, string apiName)
    {
        // int.Parse throws if DefaultTimeoutHttpCalls is missing or not a whole number; a value of
        // 30 gives a 30-second timeout, which the overload below recognises as the default and so
        // caches.
        var timeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
        var defaultTimeout = TimeSpan.FromSeconds(timeoutSeconds);
        return GetClient(accessToken, apiName, defaultTimeout);
    }

    /// <inheritdoc />
    public IProtonClient GetClient(string accessToken, string apiName, TimeSpan timeout)
    {
        // The whole body, including client construction, runs under the lock, so concurrent
        // callers wait for each other even when no caching happens.
        lock (_clientVerificationLock)
        {
            // Re-read on every call, so the caller's timeout is compared against the value
            // configured now.
            int defaultProtonTimeout = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            // The int is widened to double for the comparison: with a setting of 30,
            // TimeSpan.FromSeconds(30) gives 30.0 and matches, while 30.5 or 31 seconds fall
            // through to an uncached client.
            if (timeout.TotalSeconds.Equals(defaultProtonTimeout))
            {
                // The token is part of the key, so each token gets its own client per API; for
                // example "Sales" with token "abc" gives "Sales_abc".
                var clientKey = $"{apiName}_{accessToken}";
                if (_clients.ContainsKey(clientKey))
                {
                    return _clients[clientKey];
                }

                // If CreateClient throws for an unknown name, nothing is added and the exception
                // leaves the lock.
                var createdClient = CreateClient(accessToken, apiName, timeout);

                _clients.Add(clientKey, createdClient);
                return createdClient;
            }

            // Non-default timeouts are never stored, so each such call builds a separate client.
            return CreateClient(accessToken, apiName, timeout);
        }
    }

    private ProtonClient CreateClient(string accessToken, string apiName, TimeSpan timeout)
    {
        // Unknown names, including differently cased ones, fail here before any client is built.
        if (!_apiDefinitions.TryGetValue(apiName, out var definition))
        {
            throw new KeyNotFoundException($"Key with name '{apiName}' does not exists in _apiDefinitions");
        }

        // The base URL is shared by all APIs, and the definition supplies the endpoint, version
        // and key; the employee id is whatever the manager service reports now, and a cached
        // client keeps the value it was created with.
        var client = new ProtonClient(
            _configuration.GetString("api.base_url"),
            accessToken,
            definition,
            _managerService?.User?.EmployeeId,
            timeout);

        return client;
    }
}
