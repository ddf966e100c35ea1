// Stand-in for the app's backend and sign-in service: JSON helpers. The store keeps every entity
// as the JSON the client reads or sent (mixed camel/Pascal case, as Newtonsoft writes it), so
// fields are looked up without regard to case, the way the client's Newtonsoft binding reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Fenmetor.BribeTec.StubServer
{
    public static class J
    {
        public static readonly JsonSerializerOptions Write = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static JsonNode Parse(string text) => string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);

        public static string Text(JsonNode node) => node?.ToJsonString(Write) ?? "null";

        /// <summary>The property of that name, exact case first, then any case.</summary>
        public static JsonNode Get(this JsonObject o, string name)
        {
            if (o == null) return null;
            if (o.TryGetPropertyValue(name, out var exact)) return exact;
            foreach (var p in o) if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return null;
        }

        /// <summary>A dotted path such as "address.countryISOCode".</summary>
        public static JsonNode Path(this JsonObject o, string path)
        {
            JsonNode node = o;
            foreach (var part in path.Split('.'))
            {
                node = (node as JsonObject).Get(part);
                if (node == null) return null;
            }
            return node;
        }

        public static bool Has(this JsonObject o, string name) => !IsNull(o.Get(name));

        public static bool IsNull(JsonNode n) => n == null || (n is JsonValue v && v.GetValueKind() == JsonValueKind.Null);

        /// <summary>Sets the property, keeping the spelling it already has in the object.</summary>
        public static JsonObject Set(this JsonObject o, string name, JsonNode value)
        {
            var key = o.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name;
            o[key] = value;
            return o;
        }

        public static void Remove(this JsonObject o, string name)
        {
            foreach (var key in o.Select(p => p.Key).Where(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)).ToList()) o.Remove(key);
        }

        /// <summary>A scalar as invariant text (numbers, booleans "true"/"false"); null for objects, arrays and null.</summary>
        public static string Str(JsonNode n)
        {
            if (n is not JsonValue v) return null;
            switch (v.GetValueKind())
            {
                case JsonValueKind.String: return v.GetValue<string>();
                case JsonValueKind.Number: return v.ToJsonString();
                case JsonValueKind.True: return "true";
                case JsonValueKind.False: return "false";
                default: return null;
            }
        }

        public static string Str(this JsonObject o, string name) => Str(o.Path(name));

        public static decimal Dec(this JsonObject o, string name) => Dec(o.Path(name));

        public static decimal Dec(JsonNode n) => decimal.TryParse(Str(n), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0m;

        public static int Int(this JsonObject o, string name) => (int)o.Dec(name);

        public static bool Bool(this JsonObject o, string name) => string.Equals(o.Str(name), "true", StringComparison.OrdinalIgnoreCase);

        public static DateTime? Date(this JsonObject o, string name) => Date(o.Str(name));

        /// <summary>ISO dates, the query format yyyy-MM-ddTHH:mm, and "/Date(ms)/"; a zone or offset is dropped, the clock time is kept as written.</summary>
        public static DateTime? Date(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            if (s.StartsWith("/Date(", StringComparison.Ordinal) && long.TryParse(new string(s.Skip(6).TakeWhile(char.IsDigit).ToArray()), out var ms))
                return DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d))
                return d.DateTime;
            return null;
        }

        public static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        public static JsonArray Arr(this JsonObject o, string name) => o.Get(name) as JsonArray;

        public static IEnumerable<JsonObject> Objs(this JsonObject o, string name) => o.Arr(name)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        /// <summary>The array's scalars as text.</summary>
        public static List<string> Strs(this JsonObject o, string name) => o.Arr(name)?.Select(Str).Where(s => s != null).ToList() ?? new List<string>();

        public static JsonObject Clone(this JsonObject o) => o?.DeepClone().AsObject();

        public static JsonArray Array(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i?.DeepClone()).ToArray());

        public static JsonArray Array(params string[] items) => new JsonArray(items.Select(i => (JsonNode)i).ToArray());

        /// <summary>The identifier of the external reference with that system name (externalReferenceIds or externalReferences).</summary>
        public static string Ext(this JsonObject o, string systemName)
        {
            var refs = o.Objs("externalReferenceIds").Concat(o.Objs("externalReferences"));
            return refs.FirstOrDefault(r => string.Equals(r.Str("SystemName"), systemName, StringComparison.OrdinalIgnoreCase))?.Str("identifier");
        }

        /// <summary>The value of the extendedData entry with that key.</summary>
        public static string Extended(this JsonObject o, string key) =>
            o.Objs("extendedData").FirstOrDefault(e => string.Equals(e.Str("Key"), key, StringComparison.OrdinalIgnoreCase))?.Str("Value");

        /// <summary>Sets (or adds) an extendedData entry.</summary>
        public static void SetExtended(this JsonObject o, string key, string value)
        {
            var list = o.Arr("extendedData");
            if (list == null) o.Set("extendedData", list = new JsonArray());
            var entry = list.OfType<JsonObject>().FirstOrDefault(e => string.Equals(e.Str("Key"), key, StringComparison.OrdinalIgnoreCase));
            if (entry == null) list.Add(new JsonObject { ["Key"] = key, ["Value"] = value });
            else entry.Set("Value", value);
        }

        public static decimal Round(decimal d) => Math.Round(d, 2, MidpointRounding.AwayFromZero);
    }
}
