// Stand-in for the Xamarin.Auth package (not served here): the authenticator base classes, the
// account they produce and the event arguments of Completed and Error. A platform would show the
// sign-in pages in a web view; here OAuthLoginPresenter.PlatformLogin plays that part.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    /// <summary>Works out the user name of a new account from its properties.</summary>
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class AuthException : Exception
    {
        public AuthException(string message) : base(message)
        {
        }
    }

    /// <summary>What a sign-in ended with: the properties the service returned (the tokens).</summary>
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; }

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public Account Account { get; }

        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>Whether the sign-in UI shows errors to the user (here: writes them to trace output).</summary>
        public bool ShowErrors { get; set; } = true;

        protected internal void OnSucceeded(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        protected internal void OnError(string message)
        {
            OnError(new AuthException(message));
        }

        protected internal void OnError(Exception exception)
        {
            if (ShowErrors)
            {
                Trace.WriteLine("Xamarin.Auth: sign-in error: " + exception.Message);
            }

            Error?.Invoke(this, new AuthenticatorErrorEventArgs(exception));
        }
    }

    /// <summary>
    /// An authenticator driven by a browser: it names the first page to open and is told of every
    /// page the browser loads.
    /// </summary>
    public abstract class WebAuthenticator : Authenticator
    {
        /// <summary>The sign-in browser's cookies; the presenter's browser sends and keeps them here.</summary>
        public static CookieContainer Cookies { get; private set; } = new CookieContainer();

        public bool ClearCookiesBeforeLogin { get; set; } = true;

        public static void ClearCookies()
        {
            Cookies = new CookieContainer();
        }

        public abstract Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null);

        /// <summary>Called by the browser each time a page has loaded.</summary>
        public virtual void OnPageLoaded(Uri url)
        {
            OnPageEncountered(url, WebEx.FormDecode(url.Query), WebEx.FormDecode(url.Fragment));
        }

        protected abstract void OnPageEncountered(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment);
    }
}
