/*
 * Pair of integer ids, id and usageId, read from JSON.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class Key
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("usageId")]
        public int UsageId { get; set; }
    }
}
