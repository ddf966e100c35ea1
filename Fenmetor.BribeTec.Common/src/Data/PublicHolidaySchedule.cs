/*
 * Holds one public holiday entry as read from JSON, with its schedule name, date, description and
 * deletion flag.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data
{
    public class PublicHolidaySchedule
    {
        [JsonProperty("publicHolidaySchedule")]
        public string Schedule { get; set; }

        public string Date { get; set; }

        public string Description { get; set; }

        public bool IsDeleted { get; set; }
    }
}
