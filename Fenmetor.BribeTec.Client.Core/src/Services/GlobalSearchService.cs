/*
 * Fetches help-search suggestions from a configured endpoint and posts up or down votes on
 * articles. Each call builds its own REST client. Both methods read a base address and a timeout
 * in seconds from configuration, and set a user agent when the client has none. Each then sends
 * one request. A search returns an empty result unless the response status is a success.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Theme;
using Fenmetor.RestClient;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class GlobalSearchService : IGlobalHelpService
    {
        private readonly IConfiguration _configuration;

        public GlobalSearchService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<SearchResults> GetSuggestions(string query)
        {
            // The query is appended as-is between the configured prefix and the feed suffix, so a
            // query of vpn yields the prefix followed by vpn/feed/rss2/.
            var url = _configuration.GetString("ithelp.search") + query + "/feed/rss2/";

            // int.Parse throws if the setting is not an integer, so a bad value fails the call
            // before any request; 30 gives a 30-second timeout.
            var defaultTimeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            var defaultTimeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);

            var client = new Fenmetor.RestClient.RestClient(defaultTimeout) { BaseUrl = url };

            if (string.IsNullOrEmpty(client.UserAgent))
            {
                client.SetUserAgent(nameof(AppTheme.TeamHub));
            }

            var request = new RestRequest
            {
                IgnoreRootElement = true
            };

            var result = await client.SendAsync<SearchResults>(request).ConfigureAwait(true);

            // A null response message and a non-success status both fall through to an empty
            // result instead of an error.
            if (result.HttpResponseMessage?.IsSuccessStatusCode == true)
            {
                return result.Content;
            }

            return new SearchResults();
        }


        public async Task SendFeedback(string articleId, bool feedback)
        {
            var url = _configuration.GetString("ithelp.admin");
            // true maps to an up vote, false to a down vote.
            var vote = feedback ? "up" : "down";

            var defaultTimeoutSeconds = int.Parse(_configuration.GetString("DefaultTimeoutHttpCalls"));
            var defaultTimeout = TimeSpan.FromSeconds(defaultTimeoutSeconds);

            var client = new Fenmetor.RestClient.RestClient(defaultTimeout) {BaseUrl = url};

            if (string.IsNullOrEmpty(client.UserAgent))
            {
                client.SetUserAgent(nameof(AppTheme.TeamHub));
            }

            var request = new RestRequest
            {
                IgnoreRootElement = true,
                Method = HttpMethod.Post,
                ContentType = ContentTypes.Form
            };

            // Every voting field is added as a URL segment parameter, although the request is a
            // form post.
            request.AddParameter(name: "action", value: "ht_voting", ParameterEncoding.UrlSegment);
            request.AddParameter(name: "direction", value: vote, ParameterEncoding.UrlSegment);
            request.AddParameter(name: "type", value: "post", ParameterEncoding.UrlSegment);
            request.AddParameter(name: "nonce", value: "YOUR_NONCE", ParameterEncoding.UrlSegment);
            request.AddParameter(name: "id", value: articleId, ParameterEncoding.UrlSegment);
            request.AddParameter(name: "allow", value: "1", ParameterEncoding.UrlSegment);
            request.AddParameter(name: "display", value: "standard", ParameterEncoding.UrlSegment);

            // The string body is not read and the status is not checked, so the caller learns
            // nothing about the vote's outcome.
            await client.ExecuteAsync<string>(request).ConfigureAwait(false);
        }
    }
}
