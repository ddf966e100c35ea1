// Stand-in for the Xamarin.Auth package (not served here): the presenter that shows an
// authenticator's sign-in pages. A phone would open a web view; this stand-in hands the
// authenticator to PlatformLogin, which the host fills with a browser of its own.
using System;
using System.Threading.Tasks;

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// The platform's browser: opens the authenticator's first page, follows the sign-in service
        /// and reports the pages it loads (OnPageLoaded) until the redirect. Set by the host.
        /// </summary>
        public static Func<Authenticator, Task> PlatformLogin { get; set; }

        /// <summary>Starts the sign-in; its end comes through the authenticator's Completed or Error.</summary>
        public void Login(Authenticator authenticator)
        {
            if (authenticator is WebAuthenticator webAuthenticator && webAuthenticator.ClearCookiesBeforeLogin)
            {
                WebAuthenticator.ClearCookies();
            }

            var platformLogin = PlatformLogin;
            if (platformLogin == null)
            {
                authenticator.OnError("No sign-in browser on this platform: OAuthLoginPresenter.PlatformLogin is not set.");
                return;
            }

            Task login;
            try
            {
                login = platformLogin(authenticator);
            }
            catch (Exception ex)
            {
                login = Task.FromException(ex);
            }

            login.ContinueWith(t => authenticator.OnError(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
