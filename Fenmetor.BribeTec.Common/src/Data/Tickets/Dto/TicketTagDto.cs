/*
 * JSON form of one ticket tag: its name and whether it is a default tag.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Tickets.Dto
{
    public class TicketTagDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
    }
}
