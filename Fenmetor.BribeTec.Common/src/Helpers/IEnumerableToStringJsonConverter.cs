/*
 * Stores a JSON array of values as one comma-separated string and writes such a string back out as
 * an array.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public class IEnumerableToStringJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(string).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var token = JToken.ReadFrom(reader);
            if (token.Type == JTokenType.Array)
                return string.Join(",", token);
            throw new JsonSerializationException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var str = value?.ToString();
            // Splitting reverses the join: "a,b" writes ["a","b"], and a null value writes JSON
            // null.
            var strArray = str?.Split(',');
            serializer.Serialize(writer, strArray);
            writer.Flush();
        }
    }
}
