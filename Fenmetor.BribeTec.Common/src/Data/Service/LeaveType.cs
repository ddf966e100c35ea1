/*
 * Leave or absence type offered under a legal entity, with its request type and description, read
 * from JSON.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class LeaveType
    {
        [JsonProperty("legalEntity")]
        public string LegalEntitiy { get; set; }

        [JsonProperty("absenceRequestType")]
        public string AbsenceRequestType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
