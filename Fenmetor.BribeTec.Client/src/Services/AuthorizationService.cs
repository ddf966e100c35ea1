/*
 * Signs a user in through an OAuth login screen and keeps the resulting access token and user
 * details in memory. AuthenticateUserAsync wraps AuthenticationInternalAsync, which builds an
 * AzureAuthenticator from configuration, shows it on the main thread and turns its Completed or
 * Error event into a task. On success OnAuthCompleted copies the token fields into a UserAccount
 * and stores the access token in AuthToken, which GetCurrentlySignedInUserDetailsAsync and LogOut
 * then send to the REST service. Members this class does not provide throw NotSupportedException.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class AuthorizationService : IAuthorizationService
    {
        private readonly IRestService _restService;
        private readonly IConfiguration _configuration;

        public AuthorizationService(IRestService restService, IConfiguration configuration)
        {
            _restService = restService;
            _configuration = configuration;
        }

        /// <summary>
        /// Keep Auth Tokens in memory only, since we want to force a user to sign in every time the app is restarted
        /// </summary>
        public string AuthToken { get; set; } = null!;

        public UserInfo CurrentUser { get; set; } = null!;

        public DateTime IsUserValidCheckDate
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public bool IsUserAuthenticating
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public async Task<UserAccount?> AuthenticateUserAsync()
        {
            // Any exception is recorded on the tracker and turned into null, so callers cannot
            // tell a failed sign-in from a cancelled one.
            using var tracker = Telemetry.CreateTracker("Authenticate", "AuthenticateUserAsync");

            try
            {
                UserAccount? account = await AuthenticationInternalAsync().ConfigureAwait(false);

                // A cancelled login completes with a null account, so it is tracked as
                // unsuccessful without an exception.
                tracker.IsTelemetryDataSuccessful = account != null;

                return account;
            }
            catch (Exception ex)
            {
                tracker.SetException(ex);
            }

            return null;
        }

        public Task UpdateUserAccount(UserAccount account)
        {
            throw new NotSupportedException();
        }
        
        public async Task<UserInfo?> GetCurrentlySignedInUserDetailsAsync()
        {
            // User details are fetched once and cached; if the fetch fails, CurrentUser stays
            // null, null is returned and the next call tries again.
            if (CurrentUser == null)
            {
                try
                {
                    CurrentUser = await _restService.GetUserAsync(AuthToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackError(ex);
                }
            }
            return CurrentUser!;
        }

        public Task UpdateUserDetails(UserInfo userInfo)
        {
            throw new NotSupportedException();
        }


        public async Task LogOut()
        {
            // CurrentUser is cleared only after the sign-out call returns; AuthToken is left as it
            // was.
            await _restService.SignOutUserAsync("Bearer " + AuthToken).ConfigureAwait(false);
            CurrentUser = null!;
        }

        public Task<bool> CheckUserIsActive()
        {
            throw new NotSupportedException();
        }

        public Task<EmployeeDetails?> GetCurrentEmployee()
        {
            throw new NotSupportedException();
        }

        private Task<UserAccount?> AuthenticationInternalAsync()
        {
            // Bridges the authenticator's events to a task: whichever of Error or Completed fires
            // sets the outcome that the caller awaits.
            var authenticationCompletionSource = new TaskCompletionSource<UserAccount?>();

            AzureAuthenticator authenticator = CreateAuthenticator();

            // On iOS the web authenticator cookies are cleared here once, and the authenticator's
            // own pre-login clearing is turned off.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                WebAuthenticator.ClearCookies();
                authenticator.ClearCookiesBeforeLogin = false;
            }

            var presenter = new Xamarin.Auth.Presenters.OAuthLoginPresenter();

            // Declared before assignment so the lambda can refer to itself and unsubscribe once it
            // has run.
            EventHandler<AuthenticatorErrorEventArgs> errorEvent = null!;

            errorEvent = (sender, e) =>
            {
                Authenticator_Error(sender, e);

                authenticator.Error -= errorEvent;

                authenticationCompletionSource.SetException(e.Exception);
            };

            authenticator.Error += errorEvent;

            EventHandler<AuthenticatorCompletedEventArgs> completionEvent = null!;

            completionEvent = async (sender, e) =>
            {
                // The result, or the failure of reading it, is set before unsubscribing, so the
                // awaiting caller resumes even if a later step misbehaves.
                try
                {
                    var userAccount = await OnAuthCompleted(sender, e).ConfigureAwait(false);
                    authenticationCompletionSource.SetResult(userAccount);
                }
                catch (Exception ex)
                {
                    authenticationCompletionSource.SetException(ex);
                }

                authenticator.Completed -= completionEvent;
            };

            authenticator.Completed += completionEvent;

            // The login screen is shown on the main thread; the returned task completes later,
            // when one of the handlers runs.
            Device.BeginInvokeOnMainThread(() => presenter.Login(authenticator));

            return authenticationCompletionSource.Task;
        }

        private AzureAuthenticator CreateAuthenticator()
        {
            var authenticator = new AzureAuthenticator(_configuration.GetString("api.auth.client_id"),
                _configuration.GetString("api.auth.client_secret"),
                _configuration.GetString("api.auth.scope"),
                new Uri(_configuration.GetString("api.auth.authorize_url")),
                new Uri(_configuration.GetString("api.auth.redirect_url")),
                new Uri(_configuration.GetString("api.auth.access_token_url")))
            {
                // The library's own error display is turned off; failures still arrive through the
                // Error event.
                ShowErrors = false
            };

            return authenticator;
        }

        private static void Authenticator_Error(object sender, AuthenticatorErrorEventArgs e)
        {

        }

        private async Task<UserAccount?> OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // When the user is not authenticated, for example after cancelling, null is returned
            // and AuthToken is left unchanged.
            if (e.IsAuthenticated)
            {
                // Each of the four keys is read through the indexer; if one is absent, the
                // exception reaches the completion handler, which faults the awaited task.
                var userAccount = new UserAccount()
                {
                    IdToken = e.Account.Properties["id_token"],
                    AccessToken = e.Account.Properties["access_token"],
                    ExpiresIn = e.Account.Properties["expires_in"],
                    TokenType = e.Account.Properties["token_type"]
                };

                AuthToken = userAccount.AccessToken;

                return userAccount;
            }

            return null;
        }
    }
}
