// Stand-in for the app's backend and sign-in service: the program's start and the dispatcher.
// Every API request arrives as {base}/{endpoint}/api/v{n}/{resource} (or {base}/{endpoint}/{resource}
// for the unversioned APIs); data/endpoints.json names the endpoint segment and version of each API
// name the client's ApiFactory knows. The dispatcher checks the subscription key and the bearer
// token, reads the body, and runs the matching route under the store's lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Fenmetor.BribeTec.StubServer
{
    public static class Program
    {
        /// <summary>Usage: Fenmetor.BribeTec.StubServer [port] [data folder]. The port defaults to the data's "defaultPort" (5080).</summary>
        public static void Main(string[] args)
        {
            var folder = args.Length > 1 ? args[1] : null;
            var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : StubServer.DefaultPort(folder);
            var app = StubServer.Create(port, folder, Console.Out);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Stub server listening on {string.Join(", ", app.Urls)} (data: {app.Services.GetRequiredService<Store>().DataFolder})"));
            app.Run();
        }
    }

    public static class StubServer
    {
        /// <summary>The data folder beside the assembly (copied there by the build), else stubs/Server/data found upwards.</summary>
        public static string FindDataFolder()
        {
            var beside = Path.Combine(AppContext.BaseDirectory, "data");
            if (File.Exists(Path.Combine(beside, "endpoints.json"))) return beside;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "stubs", "Server", "data");
                if (File.Exists(Path.Combine(candidate, "endpoints.json"))) return candidate;
            }

            throw new DirectoryNotFoundException("No stubs/Server/data folder with endpoints.json was found");
        }

        public static int DefaultPort(string dataFolder = null)
        {
            var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder ?? FindDataFolder(), "endpoints.json"))).AsObject();
            return settings.Int("defaultPort") is int p && p > 0 ? p : 5080;
        }

        /// <summary>
        /// Builds the server on 127.0.0.1:port (0 picks a free port; read it back from app.Urls after
        /// StartAsync). The Store and SignIn services can be had from app.Services to look at or
        /// change the data. log, when given, gets one line per request.
        /// </summary>
        public static WebApplication Create(int port, string dataFolder = null, TextWriter log = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(StubServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var store = new Store(dataFolder ?? FindDataFolder());
            var signIn = new SignIn(store);
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(signIn);

            var app = builder.Build();
            var routes = Routes.All();
            signIn.Map(app);
            Routes.MapHelp(app, store);
            app.Map("/{**path}", (HttpContext http) => Dispatch(http, store, signIn, routes, log));
            return app;
        }

        private static async Task Dispatch(HttpContext http, Store store, SignIn signIn, List<Route> routes, TextWriter log)
        {
            var req = new Req { Http = http, S = store };
            string body = null;
            IResult result;
            try
            {
                var route = Resolve(http, store, routes, req);
                if (route == null) throw new ApiError(404, null);
                CheckAccess(http, store, signIn, route, req);
                if (http.Request.HasFormContentType) req.Form = await http.Request.ReadFormAsync();
                else if (http.Request.ContentLength != 0)
                {
                    body = await new StreamReader(http.Request.Body).ReadToEndAsync();
                    if (body.Length == 0) body = null;
                    try { req.Body = J.Parse(body); }
                    catch (System.Text.Json.JsonException) { throw new ApiError(400, "The body is not valid JSON"); }
                }

                lock (store.Gate) result = route.Handler(req);
            }
            catch (ApiError e)
            {
                result = e.Text == null ? Results.StatusCode(e.Status) : Results.Json(new { message = e.Text }, statusCode: e.Status);
            }
            catch (Exception e)
            {
                log?.WriteLine(e);
                result = Results.Json(new { message = "Stub server error: " + e.Message }, statusCode: 500);
            }

            await result.ExecuteAsync(http);
            lock (store.Gate) store.Journal.Add(new JournalEntry(http.Request.Method, http.Request.Path, http.Request.QueryString.Value, body, http.Response.StatusCode));
            log?.WriteLine($"{http.Request.Method} {http.Request.Path}{http.Request.QueryString} -> {http.Response.StatusCode}");
        }

        /// <summary>
        /// Finds the route: the first segment is the API's endpoint, then "api/v{n}" for versioned APIs
        /// (the version must be the configured one), then the resource. Repeated and trailing slashes
        /// are dropped; "/breakdown" at the root is the Pricing API's (the client builds it with a
        /// leading slash).
        /// </summary>
        private static Route Resolve(HttpContext http, Store store, List<Route> routes, Req req)
        {
            var segments = (http.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0) return null;
            var apis = store.Settings.Get("apis").AsObject();
            IEnumerable<string> candidates;
            string[] resource;
            if (segments[0].Equals("breakdown", StringComparison.OrdinalIgnoreCase))
            {
                candidates = new[] { "Pricing" };
                resource = segments;
            }
            else
            {
                var versioned = segments.Length > 2 && segments[1].Equals("api", StringComparison.OrdinalIgnoreCase) && segments[2].StartsWith("v", StringComparison.OrdinalIgnoreCase);
                var version = versioned ? segments[2].Substring(1) : null;
                resource = segments.Skip(versioned ? 3 : 1).ToArray();
                candidates = apis.Where(a => string.Equals(((JsonObject)a.Value).Str("endpoint"), segments[0], StringComparison.OrdinalIgnoreCase)
                                             && ((JsonObject)a.Value).Str("version") == version)
                                 .Select(a => a.Key).ToList();
            }

            var match = routes.Where(r => candidates.Contains(r.Api))
                .Select(r => (Route: r, Values: r.Match(http.Request.Method, resource)))
                .Where(m => m.Values != null)
                .OrderByDescending(m => m.Route.Literals)
                .FirstOrDefault();
            if (match.Route == null) return null;
            req.Api = match.Route.Api;
            req.P = match.Values;
            return match.Route;
        }

        /// <summary>The subscription key must be the configured one; bearer routes also need a live token the sign-in stand-in issued.</summary>
        private static void CheckAccess(HttpContext http, Store store, SignIn signIn, Route route, Req req)
        {
            var token = SignIn.BearerOf(http.Request.Headers.Authorization.FirstOrDefault());
            req.Me = signIn.UserOf(token);
            if (route.Access == Access.Open) return;
            if (http.Request.Headers["Ocp-Apim-Subscription-Key"].FirstOrDefault() != store.Settings.Str("subscriptionKey"))
                throw new ApiError(401, "Access denied due to missing or invalid subscription key.");
            if (route.Access == Access.Bearer && req.Me == null)
                throw new ApiError(401, token == null ? "A bearer token is required." : "The bearer token is not valid, has expired or was revoked.");
        }
    }
}
