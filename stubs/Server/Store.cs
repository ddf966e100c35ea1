// Stand-in for the app's backend and sign-in service: the in-memory store. It is seeded at start
// from the JSON files of the data folder (one file per entity family; each top-level array is a
// collection, each top-level object of arrays a group of collections named "group/key"), and then
// changed by the writes the client sends. Dates in the seed may be relative to the day the server
// starts: "@today", "@today+3", "@today-1T09:30", "@now", "@year", "@year+1", "@year-12-25",
// "@month-1-05T10:00" (the 5th of last month), so the data stays current.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Fenmetor.BribeTec.StubServer
{
    /// <summary>Bytes the server keeps: e-file contents and ticket attachments.</summary>
    public sealed record StoredFile(byte[] Data, string FileName, string ContentType);

    /// <summary>One request as it reached the server, for tests that check what the client sent.</summary>
    public sealed record JournalEntry(string Method, string Path, string Query, string Body, int Status);

    public sealed class Store
    {
        private readonly Dictionary<string, List<JsonObject>> _sets = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        private long _sequence = 700000;

        /// <summary>Every request handler runs under this lock, so handlers need no locking of their own.</summary>
        public readonly object Gate = new object();

        /// <summary>data/endpoints.json: endpoint segment and version per API name, subscription key, sign-in settings.</summary>
        public JsonObject Settings { get; private set; }

        public Dictionary<string, JsonObject> Jobs { get; } = new Dictionary<string, JsonObject>();

        /// <summary>Keyed "efile/{id}" or "attachments/{path}".</summary>
        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);

        public List<JournalEntry> Journal { get; } = new List<JournalEntry>();

        public string DataFolder { get; }

        public Store(string dataFolder)
        {
            DataFolder = dataFolder;
            foreach (var file in Directory.GetFiles(dataFolder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var root = Resolve(JsonNode.Parse(File.ReadAllText(file), documentOptions: new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip }))?.AsObject();
                if (Path.GetFileName(file).Equals("endpoints.json", StringComparison.OrdinalIgnoreCase))
                {
                    Settings = root;
                    continue;
                }

                foreach (var (name, value) in root.ToList())
                {
                    if (value is JsonArray array) Add(name, array);
                    else if (value is JsonObject group)
                        foreach (var (key, inner) in group.ToList())
                            if (inner is JsonArray innerArray) Add(name + "/" + key, innerArray);
                }
            }

            if (Settings == null) throw new InvalidOperationException($"{dataFolder}/endpoints.json is missing");
            SeedFiles();
        }

        private void Add(string name, JsonArray array)
        {
            var set = Set(name);
            foreach (var item in array.OfType<JsonObject>()) set.Add(item.Clone());
        }

        /// <summary>The collection of that name, created empty when there is none.</summary>
        public List<JsonObject> Set(string name)
        {
            if (!_sets.TryGetValue(name, out var set)) _sets[name] = set = new List<JsonObject>();
            return set;
        }

        /// <summary>The entity whose field (default "id") equals the value, compared without case.</summary>
        public JsonObject Find(string set, string value, string field = "id") =>
            value == null ? null : Set(set).FirstOrDefault(o => string.Equals(o.Str(field), value, StringComparison.OrdinalIgnoreCase));

        /// <summary>A new numeric id, unique in this server's life.</summary>
        public string NextNumber() => (++_sequence).ToString(CultureInfo.InvariantCulture);

        /// <summary>A new opaque timestamp (row version) for optimistic concurrency.</summary>
        public string NewTimeStamp() => Convert.ToBase64String(BitConverter.GetBytes(++_sequence));

        /// <summary>
        /// Seed contents move from the records into Files: an e-file's "contentText"/"contentBase64"
        /// and "contentType", and each "attachments" record (path, contentType, contentBase64).
        /// </summary>
        private void SeedFiles()
        {
            foreach (var efile in Set("efiles"))
            {
                Files["efile/" + efile.Str("id")] = new StoredFile(Content(efile), efile.Str("originalFileName"), efile.Str("contentType") ?? "application/octet-stream");
                foreach (var field in new[] { "contentText", "contentBase64", "contentType" }) efile.Remove(field);
            }

            foreach (var attachment in Set("attachments"))
                Files["attachments/" + attachment.Str("path")] = new StoredFile(Content(attachment), Path.GetFileName(attachment.Str("path")), attachment.Str("contentType") ?? "application/octet-stream");
            _sets.Remove("attachments");
        }

        private static byte[] Content(JsonObject o) =>
            o.Str("contentBase64") is string base64 ? Convert.FromBase64String(base64) : Encoding.UTF8.GetBytes(o.Str("contentText") ?? "");

        private static readonly Regex TodayToken = new Regex(@"^@today(?<d>[+-]\d+)?(T(?<t>\d{2}:\d{2}))?$");
        private static readonly Regex YearToken = new Regex(@"^@year(?<d>[+-]\d+)?(?<md>-\d{2}-\d{2}(T\d{2}:\d{2})?)?$");
        private static readonly Regex MonthToken = new Regex(@"^@month(?<d>[+-]\d+)?-(?<day>\d{2})(T(?<t>\d{2}:\d{2}))?$");

        /// <summary>Replaces the relative date tokens of the seed, everywhere in the tree.</summary>
        private static JsonNode Resolve(JsonNode node)
        {
            switch (node)
            {
                case JsonObject o:
                    foreach (var (key, value) in o.ToList()) o[key] = Resolve(value?.DeepClone());
                    return o;
                case JsonArray a:
                    var items = a.Select(i => Resolve(i?.DeepClone())).ToList();
                    a.Clear();
                    foreach (var i in items) a.Add(i);
                    return a;
                case JsonValue v when J.Str(v) is string s && s.StartsWith("@", StringComparison.Ordinal):
                    return ResolveToken(s) ?? v;
                default:
                    return node;
            }
        }

        private static JsonNode ResolveToken(string s)
        {
            var today = DateTime.Today;
            if (s == "@now") return J.Iso(DateTime.Now.AddSeconds(-DateTime.Now.Second));
            var m = TodayToken.Match(s);
            if (m.Success)
            {
                var date = today.AddDays(m.Groups["d"].Success ? int.Parse(m.Groups["d"].Value, CultureInfo.InvariantCulture) : 0);
                if (m.Groups["t"].Success) date = date.Add(TimeSpan.Parse(m.Groups["t"].Value, CultureInfo.InvariantCulture));
                return J.Iso(date);
            }

            m = YearToken.Match(s);
            if (m.Success)
            {
                var year = today.Year + (m.Groups["d"].Success ? int.Parse(m.Groups["d"].Value, CultureInfo.InvariantCulture) : 0);
                if (!m.Groups["md"].Success) return year;
                return J.Iso(DateTime.Parse(year.ToString(CultureInfo.InvariantCulture) + m.Groups["md"].Value, CultureInfo.InvariantCulture));
            }

            m = MonthToken.Match(s);
            if (m.Success)
            {
                var first = new DateTime(today.Year, today.Month, 1).AddMonths(m.Groups["d"].Success ? int.Parse(m.Groups["d"].Value, CultureInfo.InvariantCulture) : 0);
                var day = Math.Min(int.Parse(m.Groups["day"].Value, CultureInfo.InvariantCulture), DateTime.DaysInMonth(first.Year, first.Month));
                var date = first.AddDays(day - 1);
                return J.Iso(m.Groups["t"].Success ? date.Add(TimeSpan.Parse(m.Groups["t"].Value, CultureInfo.InvariantCulture)) : date);
            }

            return null;
        }
    }
}
