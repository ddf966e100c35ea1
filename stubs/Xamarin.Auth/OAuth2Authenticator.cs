// Stand-in for the Xamarin.Auth package (not served here): OAuth 2.0 sign-in through a browser.
// The authorization-code flow when an access token URL is given (the code from the redirect is
// exchanged for tokens over HTTP), the implicit flow otherwise (the tokens come in the redirect's
// fragment).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class OAuth2Authenticator : WebAuthenticator
    {
        private readonly GetUsernameAsyncFunc _getUsernameAsync;

        /// <summary>Sent with the authorize request; the redirect must bring it back unchanged.</summary>
        private readonly string _requestState = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        /// <summary>Implicit flow: the tokens come back in the redirect.</summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        /// <summary>Authorization-code flow: the code in the redirect is exchanged at accessTokenUrl.</summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentException("clientId must be provided", nameof(clientId));
            }

            ClientId = clientId;
            ClientSecret = clientSecret;
            Scope = scope ?? string.Empty;
            AuthorizeUrl = authorizeUrl ?? throw new ArgumentNullException(nameof(authorizeUrl));
            RedirectUrl = redirectUrl ?? throw new ArgumentNullException(nameof(redirectUrl));
            AccessTokenUrl = accessTokenUrl;
            IsUsingNativeUI = isUsingNativeUI;
            _getUsernameAsync = getUsernameAsync;
        }

        public string ClientId { get; }

        public string ClientSecret { get; }

        public string Scope { get; }

        public Uri AuthorizeUrl { get; }

        public Uri RedirectUrl { get; }

        public Uri AccessTokenUrl { get; }

        public bool IsUsingNativeUI { get; }

        /// <summary>The name of the token that a sign-in must return.</summary>
        public string AccessTokenName { get; set; } = "access_token";

        /// <summary>
        /// AuthorizeUrl with client_id, redirect_uri, response_type (code when an access token URL
        /// is set, token otherwise), scope and state, then the caller's own parameters.
        /// </summary>
        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new("client_id", ClientId),
                new("redirect_uri", RedirectUrl.OriginalString),
                new("response_type", AccessTokenUrl != null ? "code" : "token"),
                new("scope", Scope),
                new("state", _requestState),
            };
            parameters.AddRange(custom_query_parameters ?? new Dictionary<string, string>());

            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            var separator = string.IsNullOrEmpty(AuthorizeUrl.Query) ? "?" : "&";

            return Task.FromResult(new Uri(AuthorizeUrl.AbsoluteUri + separator + query));
        }

        /// <summary>
        /// Only the redirect page matters (same host and path as RedirectUrl). An error or a state
        /// other than the one sent ends the sign-in with Error.
        /// </summary>
        protected override void OnPageEncountered(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            if (!string.Equals(url.Host, RedirectUrl.Host, StringComparison.OrdinalIgnoreCase) ||
                url.AbsolutePath != RedirectUrl.AbsolutePath)
            {
                return;
            }

            var all = query.Concat(fragment).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);

            if (all.TryGetValue("error", out var error))
            {
                OnError("OAuth Error = " + (all.TryGetValue("error_description", out var description) ? description : error));
                return;
            }

            if (all.TryGetValue("state", out var state) && state != _requestState)
            {
                OnError("Invalid state from server. Possible forgery!");
                return;
            }

            OnRedirectPageLoaded(url, query, fragment);
        }

        /// <summary>
        /// Tokens in the fragment complete the sign-in at once; a code in the query is exchanged
        /// for them first.
        /// </summary>
        protected virtual void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            if (fragment.ContainsKey(AccessTokenName))
            {
                OnRetrievedAccountProperties(fragment);
            }
            else if (AccessTokenUrl != null && query.TryGetValue("code", out var code))
            {
                ExchangeCodeAsync(code).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        OnError(t.Exception.GetBaseException());
                    }
                    else
                    {
                        OnRetrievedAccountProperties(t.Result);
                    }
                });
            }
            else
            {
                OnError("Expected " + (AccessTokenUrl != null ? "code" : AccessTokenName) + " in response, but did not receive one.");
            }
        }

        /// <summary>Completes the sign-in with an account holding these properties (the tokens).</summary>
        protected virtual void OnRetrievedAccountProperties(IDictionary<string, string> accountProperties)
        {
            if (_getUsernameAsync == null)
            {
                OnSucceeded(new Account(null, accountProperties));
                return;
            }

            _getUsernameAsync(accountProperties).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    OnError(t.Exception.GetBaseException());
                }
                else
                {
                    OnSucceeded(new Account(t.Result, accountProperties));
                }
            });
        }

        /// <summary>POSTs the code to AccessTokenUrl as a form; the answer is JSON or form-encoded.</summary>
        private async Task<IDictionary<string, string>> ExchangeCodeAsync(string code)
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", RedirectUrl.OriginalString },
                { "client_id", ClientId },
            };
            if (!string.IsNullOrEmpty(ClientSecret))
            {
                form["client_secret"] = ClientSecret;
            }

            using var client = new HttpClient();
            using var response = await client.PostAsync(AccessTokenUrl, new FormUrlEncodedContent(form)).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var data = body.TrimStart().StartsWith("{") ? WebEx.JsonDecode(body) : WebEx.FormDecode(body);
            if (data.TryGetValue("error", out var error))
            {
                throw new AuthException("Error authenticating: " + error);
            }

            if (!data.ContainsKey(AccessTokenName))
            {
                throw new AuthException("Expected " + AccessTokenName + " in access token response, but did not receive one.");
            }

            return data;
        }
    }
}
