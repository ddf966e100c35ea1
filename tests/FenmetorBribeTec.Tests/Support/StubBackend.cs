using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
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
            await app.StartAsync();
            return new StubBackend(app);
        }

        public string IssueToken(string upn = "jane.doe@corp.example") => App.Services.GetRequiredService<SignIn>().IssueToken(upn);

        /// <summary>The remote store the way AppSetup builds it: ApiFactory over the settings.</summary>
        public RemoteApiService CreateRemoteApi(string token)
        {
            return new RemoteApiService(new ApiFactory(Configuration, null), Configuration, new QuietTelemetry()) { AuthToken = token };
        }

        public List<JournalEntry> Journal()
        {
            lock (Store.Gate)
            {
                return Store.Journal.ToList();
            }
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
