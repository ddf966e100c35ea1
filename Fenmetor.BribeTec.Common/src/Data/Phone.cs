/*
 * Maps a phone entry's JSON fields phoneTypeId and number to typed properties.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data
{
    public class Phone
    {
        [JsonProperty("phoneTypeId")]
        public int PhoneTypeId { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }
    }
}
