// Stand-in for the app's backend and sign-in service: the sign-in part (an OAuth2 authorization-code flow,
// as the client's AzureAuthenticator and RestService use it): authorize redirects to the redirect_uri with a
// one-time code and the same state; token exchanges the code for access_token, id_token,
// expires_in and token_type; user info answers the signed-in user for a live token; end session
// revokes the token. The backend stand-in accepts only the access tokens issued here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Fenmetor.BribeTec.StubServer
{
    /// <summary>
    /// Runs an OAuth2 authorization-code sign-in on the paths that Map reads from the signIn
    /// settings. Authorize checks client_id and that redirect_uri is absolute, takes the user from
    /// login_hint or the default user, and redirects back with a one-time code valid for five
    /// minutes, plus the caller's state. Token reads a form body and checks the client, and the
    /// secret only when one is configured. It then spends that code, which must come with the same
    /// client_id and redirect_uri, or a refresh token, whose old session it revokes. Issue files a
    /// new session under a random access token, with an unsigned id_token. UserOf accepts only
    /// known, unexpired, unrevoked tokens; Logout revokes by bearer token or id_token_hint. The
    /// code and session dictionaries are used only under the store's Gate lock.
    /// </summary>
    public sealed class SignIn
    {
        private sealed record Code(string Upn, string ClientId, string RedirectUri, string Scope, DateTime Expires);

        private sealed class Session
        {
            public string Upn, Scope, IdToken, RefreshToken;
            public DateTime Expires;
            public bool Revoked;
        }

        private readonly Store _store;
        private readonly Dictionary<string, Code> _codes = new Dictionary<string, Code>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

        public SignIn(Store store) => _store = store;

        private JsonObject Settings => _store.Settings.Get("signIn").AsObject();

        private int Lifetime => Settings.Int("tokenLifetimeSeconds") is int s && s > 0 ? s : 3600;

        public void Map(WebApplication app)
        {
            app.MapGet(Settings.Str("authorizePath"), Authorize);
            app.MapPost(Settings.Str("tokenPath"), Token);
            app.MapMethods(Settings.Str("userInfoPath"), new[] { "GET", "POST" }, UserInfo);
            app.MapMethods(Settings.Str("logoutPath"), new[] { "GET", "POST" }, Logout);
        }

        public static string BearerOf(string header) =>
            header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;

        /// <summary>The internal user a live access token was issued to; null for unknown, expired or revoked tokens.</summary>
        public JsonObject UserOf(string accessToken)
        {
            if (accessToken == null) return null;
            lock (_store.Gate)
            {
                return _sessions.TryGetValue(accessToken, out var s) && !s.Revoked && s.Expires > DateTime.UtcNow ? User(s.Upn) : null;
            }
        }

        /// <summary>Issues an access token straight away (for tests that do not need the web flow).</summary>
        public string IssueToken(string upn)
        {
            lock (_store.Gate)
            {
                if (User(upn) == null) throw new ArgumentException($"No active user {upn}", nameof(upn));
                return Issue(upn, Settings.Str("scope")).Access;
            }
        }

        private JsonObject User(string upn) =>
            _store.Set("internalUsers").FirstOrDefault(u => string.Equals(u.Str("upn"), upn, StringComparison.OrdinalIgnoreCase) && u.Bool("isActive"));

        private static string Random(string prefix) =>
            prefix + WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(24));

        private IResult Authorize(HttpRequest request)
        {
            string P(string name) => request.Query[name].FirstOrDefault();
            var redirect = P("redirect_uri");
            if (P("client_id") != Settings.Str("clientId")) return Results.BadRequest(new { error = "unauthorized_client", error_description = "Unknown client_id" });
            if (!Uri.TryCreate(redirect, UriKind.Absolute, out _)) return Results.BadRequest(new { error = "invalid_request", error_description = "redirect_uri must be an absolute URL" });

            var state = P("state");
            string Back(string query) => redirect + (redirect.Contains('?') ? "&" : "?") + query + (state == null ? "" : "&state=" + Uri.EscapeDataString(state));
            if (P("response_type") != "code") return Results.Redirect(Back("error=unsupported_response_type&error_description=" + Uri.EscapeDataString("Only response_type=code is served")));

            lock (_store.Gate)
            {
                var upn = P("login_hint") ?? Settings.Str("defaultUser");
                if (User(upn) == null) return Results.Redirect(Back("error=access_denied&error_description=" + Uri.EscapeDataString($"No active user {upn}")));
                var code = Random("code_");
                _codes[code] = new Code(upn, P("client_id"), redirect, P("scope") ?? Settings.Str("scope"), DateTime.UtcNow.AddMinutes(5));
                return Results.Redirect(Back("code=" + Uri.EscapeDataString(code)));
            }
        }

        private async Task<IResult> Token(HttpRequest request)
        {
            if (!request.HasFormContentType) return Error("invalid_request", "The body must be application/x-www-form-urlencoded");
            var form = await request.ReadFormAsync();
            string F(string name) => form[name].FirstOrDefault();
            var secret = Settings.Str("clientSecret");
            if (F("client_id") != Settings.Str("clientId")) return Error("invalid_client", "Unknown client_id");
            if (!string.IsNullOrEmpty(secret) && F("client_secret") != secret) return Error("invalid_client", "Wrong client_secret");

            lock (_store.Gate)
            {
                Session session;
                switch (F("grant_type"))
                {
                    case "authorization_code":
                        var value = F("code") ?? "";
                        if (!_codes.Remove(value, out var code) || code.Expires < DateTime.UtcNow) return Error("invalid_grant", "The code is unknown, used or expired");
                        if (code.ClientId != F("client_id") || code.RedirectUri != F("redirect_uri")) return Error("invalid_grant", "client_id or redirect_uri differ from the authorize request");
                        session = Issue(code.Upn, code.Scope).Session;
                        break;
                    case "refresh_token":
                        var old = _sessions.Values.FirstOrDefault(s => s.RefreshToken == F("refresh_token") && !s.Revoked);
                        if (old == null) return Error("invalid_grant", "The refresh token is unknown or revoked");
                        old.Revoked = true;
                        session = Issue(old.Upn, old.Scope).Session;
                        break;
                    default:
                        return Error("unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
                }

                var access = _sessions.First(s => s.Value == session).Key;
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = access,
                    ["id_token"] = session.IdToken,
                    ["token_type"] = "Bearer",
                    ["expires_in"] = Lifetime,
                    ["refresh_token"] = session.RefreshToken,
                    ["scope"] = session.Scope
                });
            }
        }

        private (string Access, Session Session) Issue(string upn, string scope)
        {
            var user = User(upn);
            var expires = DateTime.UtcNow.AddSeconds(Lifetime);
            var claims = new JsonObject
            {
                ["iss"] = "stub-sign-in", ["aud"] = Settings.Str("clientId"), ["sub"] = user.Str("id"), ["upn"] = upn, ["email"] = upn,
                ["given_name"] = user.Str("firstName"), ["family_name"] = user.Str("lastName"),
                ["exp"] = new DateTimeOffset(expires).ToUnixTimeSeconds()
            };
            string Part(string json) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(json));
            var session = new Session
            {
                Upn = upn, Scope = scope, Expires = expires, RefreshToken = Random("rt_"),
                IdToken = Part("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Part(claims.ToJsonString()) + "."
            };
            var access = Random("at_");
            _sessions[access] = session;
            return (access, session);
        }

        private static IResult Error(string error, string description) =>
            Results.Json(new { error, error_description = description }, statusCode: 400);

        /// <summary>BasicIdentity {UserName, GivenName, FamilyName}, plus the usual OpenID Connect names.</summary>
        private IResult UserInfo(HttpRequest request)
        {
            var user = UserOf(BearerOf(request.Headers.Authorization.FirstOrDefault()));
            if (user == null) return Results.Json(new { error = "invalid_token" }, statusCode: 401);
            return Results.Json(new Dictionary<string, object>
            {
                ["UserName"] = user.Str("upn"), ["GivenName"] = user.Str("firstName"), ["FamilyName"] = user.Str("lastName"),
                ["sub"] = user.Str("id"), ["preferred_username"] = user.Str("upn"), ["email"] = user.Str("upn"),
                ["given_name"] = user.Str("firstName"), ["family_name"] = user.Str("lastName"), ["name"] = user.Str("firstName") + " " + user.Str("lastName")
            });
        }

        /// <summary>The client sends "Authorization: Bearer {token}". Always 200.</summary>
        private IResult Logout(HttpRequest request)
        {
            var token = BearerOf(request.Headers.Authorization.FirstOrDefault());
            lock (_store.Gate)
            {
                if (token != null && _sessions.TryGetValue(token, out var session)) session.Revoked = true;
                var hint = request.Query["id_token_hint"].FirstOrDefault();
                foreach (var s in _sessions.Values.Where(s => hint != null && s.IdToken == hint)) s.Revoked = true;
            }

            return Results.Text("Signed out", "text/plain");
        }
    }
}
