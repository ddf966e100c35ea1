using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.StubServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// The backend stand-in started in-process on a free port, and the app's own settings file
    /// pointed at it.
    /// </summary>
    public sealed class StubBackend : IAsyncDisposable
    {
        private StubBackend(WebApplication app)
        {
            App = app;
            BaseUrl = app.Urls.First();
            var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            foreach (var key in settings.Keys.ToList())
            {
                settings[key] = settings[key].Replace("http://127.0.0.1:5080", BaseUrl);
            }

            var builder = new ConfigurationBuilder();
            builder.Add(settings);
            Configuration = builder.Build();
        }

        public WebApplication App { get; }

        public string BaseUrl { get; }

        public IConfiguration Configuration { get; }

        public Store Store => App.Services.GetRequiredService<Store>();

        public static async Task<StubBackend> StartAsync()
        {
            var app = StubServer.Create(0);
            JournalSignIn(app);
            await app.StartAsync();
            return new StubBackend(app);
        }

        /// <summary>The user a live access token belongs to (its upn); null for a token the server never issued, or revoked.</summary>
        public string UpnOf(string accessToken) => App.Services.GetRequiredService<SignIn>().UserOf(accessToken)?.Str("upn");

        public string IssueToken(string upn = "jane.doe@corp.example") => App.Services.GetRequiredService<SignIn>().IssueToken(upn);

        public List<JournalEntry> Journal()
        {
            lock (Store.Gate)
            {
                return Store.Journal.ToList();
            }
        }

        /// <summary>
        /// The server journals the API requests it dispatches; the sign-in service's calls (authorize,
        /// token, user info, end session) are answered apart, so they are journaled here the same way.
        /// </summary>
        private static void JournalSignIn(WebApplication app)
        {
            var store = app.Services.GetRequiredService<Store>();
            var signIn = store.Settings.Get("signIn").AsObject();
            var paths = new[] { "authorizePath", "tokenPath", "userInfoPath", "logoutPath" }.Select(key => signIn.Str(key)).ToList();
            app.Use(async (http, next) =>
            {
                await next();
                if (paths.Contains(http.Request.Path.Value, StringComparer.OrdinalIgnoreCase))
                {
                    lock (store.Gate)
                    {
                        store.Journal.Add(new JournalEntry(http.Request.Method, http.Request.Path, http.Request.QueryString.Value, null, http.Response.StatusCode));
                    }
                }
            });
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
