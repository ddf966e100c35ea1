/*
 * Talks to the authentication endpoints directly with a new RestClient per call, and to the
 * InternalUsers API through the API factory. GetUserAsync chains two requests. First, GetIdentity
 * resolves the token to a basic identity. Then that identity's user name serves as the upn filter
 * to fetch the employee record that fills the rest of UserInfo. Every request takes its timeout
 * from DefaultTimeoutHttpCalls through int.Parse, so a non-numeric setting throws before anything
 * is sent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.RestClient;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    [ExcludeFromCodeCoverage]
    public class RestService : IRestService
    {
        private readonly IConfiguration _configuration;
        private readonly IApiFactory _apiFactory;

        public RestService(IConfiguration configuration, IApiFactory protonFactory)
        {
            _configuration = configuration;
            _apiFactory = protonFactory;
        }

        /// <inheritdoc />
        public async Task SignOutUserAsync(string token)
        {
            var defaultTimeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            var defaultTimeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);
            var client = new RestClient.RestClient(defaultTimeout)
            {
                BaseUrl = _configuration.GetString("api.auth.logout_url"),
                UserAgent = "TeamHub"
            };

            var request = new RestRequest();
            // The token goes out as the raw Authorization value with no "Bearer " prefix, unlike
            // the other requests here; the response is awaited but not inspected.
            request.AddHeader("Authorization", token);

            await client.SendAsync<string>(request).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<UserInfo> GetUserAsync(string token)
        {
            // A null identity, which GetIdentity returns on a non-success status, ends the lookup
            // with null before the users API is called.
            var identity = await GetIdentity(token).ConfigureAwait(true);
            if (identity is null)
            {
                return null;
            }

            // Name joins the given and family names with one space, so "Ana" and "Diaz" give "Ana
            // Diaz".
            var userInfo = new UserInfo()
            {
                Email = identity.UserName,
                Name = $"{identity.GivenName} {identity.FamilyName}"
            };

            // Takes the factory's default-timeout path, so this client is cached per token.
            var protonClient = _apiFactory.GetClient(token, "InternalUsers");

            var query = new Query();
            query["upn"] = identity.UserName;
            var result = await protonClient.GetListAsync<EmployeeDetails>("internalUsers",query, RequestMode.Extended).ConfigureAwait(false);

            // Only the first match for the upn is used; no match or a null list returns null, and
            // the identity already built is discarded.
            var currentUserDetails = result?.FirstOrDefault();
            if (currentUserDetails is null)
            {
                return null;
            }

            userInfo.HomeCenterId = currentUserDetails.HomeCentreId;
            userInfo.EmployeeId = currentUserDetails.Id;
            userInfo.ManagerId = currentUserDetails.ManagerId;
            userInfo.IsActive = currentUserDetails.IsActive;
            userInfo.FirstName = currentUserDetails.FirstName;
            userInfo.LastName = currentUserDetails.LastName;
            userInfo.HrJobDescription = currentUserDetails.HrJobDescription;
            userInfo.ServiceRole = currentUserDetails.Role;

            return userInfo;
        }

        /// <inheritdoc />
        public async Task<bool> CheckTokenIsValid(string token)
        {
            var defaultTimeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            var defaultTimeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);
            var client = new RestClient.RestClient(defaultTimeout)
            {
                BaseUrl = _configuration.GetString("api.auth.user_info_url"),
            };

            // The agent is set only when the new client does not already carry one.
            if (string.IsNullOrEmpty(client.UserAgent))
            {
                client.SetUserAgent("TeamHub");
            }

            var request = new RestRequest();
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.SendAsync<string>(request).ConfigureAwait(false);
            // Any non-success status counts as invalid; exceptions from the send are not caught
            // here and reach the caller.
            if (!response.HttpResponseMessage.IsSuccessStatusCode)
            {
                return false;
            }

            return true;
        }

        private async Task<BasicIdentity> GetIdentity(string token)
        {
            var defaultTimeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            var defaultTimeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);
            var client = new RestClient.RestClient(defaultTimeout)
            {
                BaseUrl = _configuration.GetString("api.auth.user_info_url"),
            };

            if (string.IsNullOrEmpty(client.UserAgent))
            {
                client.SetUserAgent("TeamHub");
            }

            var request = new RestRequest();
            request.AddHeader("Authorization", "Bearer " + token);

            var userInfoResponse = await client.SendAsync<BasicIdentity>(request).ConfigureAwait(false);

            // Content is returned only on success; a failed status gives null rather than
            // throwing.
            if (userInfoResponse.HttpResponseMessage.IsSuccessStatusCode)
            {
                return userInfoResponse.Content;
            }

            return null;
        }
    }
}
