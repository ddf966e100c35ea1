/*
 * Base for read-only Json.NET converters that deserialize into a subclass of T chosen from the
 * JSON content. ReadJson loads the whole object and asks the derived Create method for an empty
 * instance of the right class. It then lets the serializer fill that instance from the same
 * object.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public abstract class JsonHierarchyConverter<T> : JsonConverter
    {
        protected abstract T Create(JObject jsonObject);

        /// <summary>
        /// Returning false makes Json.NET serialize these types by its normal rules, so the
        /// serializer does not reach WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var jsonObject = JObject.Load(reader);
            var document = Create(jsonObject);
            // A fresh reader over the loaded JObject is needed because JObject.Load has already
            // consumed the original reader.
            serializer.Populate(jsonObject.CreateReader(), document);
            return document;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Doesn't support serialization");
        }
    }
}
