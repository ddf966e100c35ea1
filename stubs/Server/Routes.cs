// Stand-in for the app's backend and sign-in service: the route table and the helpers the route
// families share. Each Routes.*.cs file adds one family of APIs (see ROUTES.md for the contract).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Fenmetor.BribeTec.StubServer
{
    public static partial class Routes
    {
        private sealed class Table
        {
            public readonly List<Route> List = new List<Route>();

            public void Get(string api, string path, Handler h, Access a = Access.Bearer) => Add(api, "GET", path, h, a);
            public void Post(string api, string path, Handler h, Access a = Access.Bearer) => Add(api, "POST", path, h, a);
            public void Put(string api, string path, Handler h, Access a = Access.Bearer) => Add(api, "PUT", path, h, a);
            public void Delete(string api, string path, Handler h, Access a = Access.Bearer) => Add(api, "DELETE", path, h, a);

            private void Add(string api, string verb, string path, Handler h, Access a) =>
                List.Add(new Route { Api = api, Verb = verb, Segments = path.Split('/'), Handler = h, Access = a });
        }

        /// <summary>The API names of the client's ApiFactory that poll jobs/{jobId}.</summary>
        private static readonly string[] JobApis =
            { "Companies", "Customers", "Orders", "Bookings", "Products", "Sales", "Invoices", "Operations", "Memberships", "Attendance", "Pricing" };

        public static List<Route> All()
        {
            var t = new Table();
            People(t);
            Companies(t);
            Centres(t);
            Bookings(t);
            Billing(t);
            Operations(t);
            foreach (var api in JobApis) t.Get(api, "jobs/{id}", r => R.OkOr404(r.S.Jobs.TryGetValue(r["id"], out var job) ? job : null));
            return t.List;
        }

        // ---- shared helpers ----

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>No list means no filter; otherwise the value must be one of the list.</summary>
        private static bool In(List<string> list, string value) => list == null || list.Any(x => Same(x, value));

        /// <summary>No filter value means no filter; otherwise equal without case.</summary>
        private static bool Is(string filter, string value) => filter == null || Same(filter, value);

        private static bool Contains(string text, string part) => part == null || (text ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>A search term: a trailing '*' means "starts with", otherwise "contains", both without case.</summary>
        private static bool Matches(string term, params string[] texts)
        {
            if (string.IsNullOrWhiteSpace(term)) return true;
            var words = term.Replace("*", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return words.All(w => texts.Any(t => Contains(t, w)));
        }

        /// <summary>Whether [start, end] overlaps [from, to] (open ends when from/to are missing).</summary>
        private static bool Overlaps(DateTime? start, DateTime? end, DateTime? from, DateTime? to) =>
            (to == null || start == null || start <= to) && (from == null || end == null || end >= from);

        private static string Now() => J.Iso(DateTime.Now);

        private static JsonObject Location(Req r, string id) => r.S.Find("locations", id);

        private static JsonObject Account(Req r, string id) => r.S.Find("accounts", id);

        private static JsonObject Contact(Req r, string id) => r.S.Find("contacts", id);

        private static JsonObject User(Req r, string id) => r.S.Find("internalUsers", id);

        private static string FullName(JsonObject person) => $"{person?.Str("firstName")} {person?.Str("lastName")}".Trim();

        private static JsonObject Must(JsonObject entity, string what) => entity ?? throw R.Bad($"Unknown {what}");

        private static JsonObject Found(JsonObject entity) => entity ?? throw new ApiError(404, null);

        /// <summary>The key references of a type (keyReferenceTypes/{type}).</summary>
        private static List<JsonObject> KeyRefs(Req r, string type) => r.S.Set("keyReferenceTypes/" + type);

        private static bool KeyRefExists(Req r, string type, string id) =>
            KeyRefs(r, type).Any(k => Same(k.Str("Id") ?? k.Str("id"), id));

        private static string KeyRefDescription(Req r, string type, string id) =>
            KeyRefs(r, type).FirstOrDefault(k => Same(k.Str("Id") ?? k.Str("id"), id)) is JsonObject k ? k.Str("Description") ?? k.Str("description") : null;

        /// <summary>The country record of a location.</summary>
        private static JsonObject CountryOf(Req r, JsonObject location) => r.S.Find("countries", location?.Str("address.countryISOCode"), "Id");

        private static decimal VatRate(Req r, JsonObject location) =>
            decimal.TryParse(CountryOf(r, location)?.Extended("vatRate"), NumberStyles.Float, Inv, out var rate) ? rate / 100m : 0.2m;

        private static string CurrencySymbol(Req r, string currencyId) => r.S.Find("currencies", currencyId)?.Str("symbol") ?? currencyId;

        /// <summary>Team of a user: the manager, the peers (same manager) and the direct reports.</summary>
        private static IEnumerable<JsonObject> Team(Req r, JsonObject user)
        {
            var id = user.Str("id");
            var manager = user.Str("managerId");
            return r.S.Set("internalUsers").Where(u => !Same(u.Str("id"), id)
                && (Same(u.Str("id"), manager) || (manager != null && Same(u.Str("managerId"), manager)) || Same(u.Str("managerId"), id)));
        }

        /// <summary>Adds the entity to the collection and returns it.</summary>
        private static JsonObject Save(Req r, string set, JsonObject entity)
        {
            r.S.Set(set).Add(entity);
            return entity;
        }

        private static void Replace(Req r, string set, JsonObject old, JsonObject updated)
        {
            var list = r.S.Set(set);
            list[list.IndexOf(old)] = updated;
        }

        private static int Months(DateTime start, DateTime end) => Math.Max(1, (int)Math.Ceiling((end - start).TotalDays / 30.4375));
    }
}
