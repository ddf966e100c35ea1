/*
 * Lets a List<ContactRole> travel in JSON as a plain array of role ids, for example [3, 7], and
 * rebuilds the list from such an array.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public class ContactRoleJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(List<ContactRole>);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var roleIDs = serializer.Deserialize<List<int>>(reader);
            // Each rebuilt ContactRole has only RoleId set; a JSON null gives null.
            return roleIDs?.Select(crid => new ContactRole { RoleId = crid }).ToList();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null list, or a value of another type, serializes as JSON null.
            var roleIDs = (value as List<ContactRole>)?.Select(cr => cr.RoleId);
            serializer.Serialize(writer, roleIDs);
        }
    }
}
