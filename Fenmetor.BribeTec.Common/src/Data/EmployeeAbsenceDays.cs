using Newtonsoft.Json;
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Absence Days such as start duration and end duration.
    /// </summary>
    public class EmployeeAbsenceDays
    {
        /// <summary>
        /// Start date of absence.
        /// </summary>
        /// <value>The start date.</value>
        [JsonProperty("dailyDurationDay")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Start duration.
        /// </summary>
        /// <value>The start.</value>
        [JsonProperty("dailyDurationStart")]
        public double Start { get; set; }

        /// <summary>
        /// End duration.
        /// </summary>
        /// <value>The end.</value>
        [JsonProperty("dailyDurationEnd")]
        public double End { get; set; }
    }
}
