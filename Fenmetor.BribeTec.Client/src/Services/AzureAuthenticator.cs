/*
 * Extends the Xamarin.Auth OAuth2 authenticator to add an identity-provider hint to the authorize
 * request and to exchange an authorization code for tokens itself. OnRedirectPageLoaded takes
 * tokens from the URL fragment, or posts a query code to the token endpoint via
 * RequestAccessTokenAsync, and then reports them with OnRetrievedAccountProperties. A lock-guarded
 * flag set there makes OnPageEncountered stop forwarding later authorize-page visits, and
 * IsRetrievingToken keeps a code from being exchanged twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class AzureAuthenticator : OAuth2Authenticator
    {
        public bool IsRetrievingToken { get; set; } = false;
        private readonly object _redirectPageLock = new object();
        private bool _redirectPageLoaded = false;

        public AzureAuthenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl)
            : base(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl, null, false)
        {
            // Kept separately so the code exchange can send the same redirect URI string that was
            // given for authorization.
            RedirectUri = redirectUrl;
        }

        public AzureAuthenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
            : base(clientId, scope, authorizeUrl, redirectUrl, null, false)
        {
            RedirectUri = redirectUrl;
        }

        public Uri RedirectUri { get; set; }

        public override void OnPageLoaded(Uri url)
        {
            base.OnPageLoaded(url);
        }

        public override async Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            if (custom_query_parameters == null)
            {
                custom_query_parameters = new Dictionary<string, string>();
            }

            // A caller-supplied acr_values entry is left as is; otherwise acr_values=idp:aad is
            // added to the authorize request.
            if (!custom_query_parameters.ContainsKey("acr_values"))
            {
                custom_query_parameters.Add("acr_values", "idp:aad");
            }

            return await base.GetInitialUrlAsync(custom_query_parameters);
        }

        public Task<IDictionary<string, string>> RequestAccessTokenAsync(string code, string redirectUrl)
        {
            var queryValues = new Dictionary<string, string>
            {
                {"grant_type", "authorization_code"},
                {"code", code},
                {"redirect_uri", redirectUrl},
                {"client_id", ClientId},
            };

            // client_secret is sent only when one was configured; with a null or empty secret the
            // form carries just the grant type, code, redirect URI and client ID.
            if (!string.IsNullOrEmpty(ClientSecret))
            {
                queryValues["client_secret"] = ClientSecret;
            }

            return RequestAccessTokenAsync(queryValues);
        }

        public async Task<IDictionary<string, string>> RequestAccessTokenAsync(IDictionary<string, string> queryValues)
        {
            IDictionary<string, string> data = new Dictionary<string, string>();
            using (var tracker = Telemetry.CreateTracker("Authentication", "RequestAccessTokenAsync"))
            {
                // Create & setup a new content object
                var content = new FormUrlEncodedContent(queryValues);

                var client = new HttpClient();
                var response = await client.PostAsync(AccessTokenUrl, content).ConfigureAwait(false);

                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                tracker.AddProperty("AccessTokenStatus", response.StatusCode.ToString());
                tracker.AddProperty("AccessTokenPhrase", response.ReasonPhrase);

                // The body is treated as JSON if it contains any brace and as form-encoded
                // otherwise. The HTTP status itself is only logged, so an error is detected from
                // the decoded keys.
                data = body.Contains("{")
                    ? WebEx.JsonDecode(body)
                    : WebEx.FormDecode(body);

                if (data.ContainsKey("error"))
                {
                    tracker.AddProperty("AccessTokenError", data["error"]);

                    throw new AuthException("Error authenticating: " + data["error"]);
                }

                // A body without an error key still fails if it lacks the access token field named
                // by AccessTokenName.
                if (!data.ContainsKey(AccessTokenName))
                {
                    tracker.AddProperty("AccessTokenResponse", body);

                    throw new AuthException("Expected " + AccessTokenName + " in access token response, but did not receive one.");
                }
            }

            return data;
        }

        protected override void OnPageEncountered(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            if (IsAuthorizeUri(url))
            {
                lock (_redirectPageLock)
                {
                    // Once the redirect page has loaded, a later visit to the authorize page waits
                    // two seconds while holding the lock and is then dropped instead of reaching
                    // the base handler.
                    if (_redirectPageLoaded)
                    {
                        Task.Delay(2000).GetAwaiter().GetResult();
                        return;
                    }
                }
            }

            base.OnPageEncountered(url, query, fragment);
        }

        protected override void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            lock (_redirectPageLock)
            {
                _redirectPageLoaded = true;
            }
            
            // A token in the fragment means no code exchange is needed, so the properties are
            // reported at once.
            if (fragment.ContainsKey("access_token"))
            {
                OnRetrievedAccountProperties(fragment);
            }
            else
            {
                if (query.ContainsKey("code"))
                {
                    // The flag is set before the exchange is scheduled, so a second redirect with
                    // a code returns here instead of exchanging it again.
                    if (IsRetrievingToken)
                    {
                        return;
                    }

                    IsRetrievingToken = true;

                    // The exchange runs on the main thread, and its result or any exception is
                    // passed back through OnRetrievedAccountProperties or OnError.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var result = await RequestAccessTokenAsync(query["code"], RedirectUri.OriginalString);
                            OnRetrievedAccountProperties(result);
                        }
                        catch (Exception e)
                        {
                            OnError(e);
                        }
                    });
                }
                else
                {
                    OnError("Expected code in response, but did not receive one.");
                }
            }
        }

        private bool IsAuthorizeUri(Uri url)
        {
            // Only host and path are compared, so URLs that differ in scheme, port, query or
            // fragment still match.
            return url.Host == AuthorizeUrl.Host && url.AbsolutePath == AuthorizeUrl.AbsolutePath;
        }
    }
}
