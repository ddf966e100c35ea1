// Stand-in for the Xamarin.Auth package (not served here): decoding of form-encoded and JSON
// answers of a sign-in service into flat name/value dictionaries.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Xamarin.Auth
{
    public static class WebEx
    {
        /// <summary>
        /// "a=1&amp;b=x%20y" (a leading '?' or '#' is skipped) into a=1, b="x y". A name given twice
        /// keeps its last value.
        /// </summary>
        public static IDictionary<string, string> FormDecode(string encoded)
        {
            var values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(encoded))
            {
                return values;
            }

            foreach (var pair in encoded.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                values[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }

            return values;
        }

        /// <summary>
        /// The top-level members of a JSON object: strings as they are, numbers, booleans, objects
        /// and arrays as their JSON text, null as null.
        /// </summary>
        public static IDictionary<string, string> JsonDecode(string json)
        {
            var values = new Dictionary<string, string>();
            using var document = JsonDocument.Parse(json);
            foreach (var member in document.RootElement.EnumerateObject())
            {
                values[member.Name] = member.Value.ValueKind switch
                {
                    JsonValueKind.String => member.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => member.Value.GetRawText()
                };
            }

            return values;
        }

        private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
