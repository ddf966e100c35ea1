/*
 * Id and description pair read from JSON and stored in SQLite, keyed by Id.
 */
using Newtonsoft.Json;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class DocumentType
    {
        [PrimaryKey, JsonProperty("Id")]
        public int Id {get;set;}

        [JsonProperty("Description")]
        public string Description {get;set;}
    }
}
