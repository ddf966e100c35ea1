using Newtonsoft.Json;
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Employee Timeoff summary.
    /// </summary>
    public class EmployeeTimeOffSummary
    {
        /// <summary>
        /// Gets or sets the employee id.
        /// </summary>
        /// <value>The employee id.</value>
        [JsonProperty("internalUserId")]
        public string EmployeeId { get; set; }

        /// <summary>
        /// Gets or sets the total days.
        /// </summary>
        /// <value>The total days.</value>
        [JsonProperty("totalEntitlementDays")]
        public float TotalDays { get; set; }

        /// <summary>
        /// Gets or sets the booked days.
        /// </summary>
        /// <value>The booked days.</value>
        [JsonProperty("totalBookedDays")]
        public float BookedDays { get; set; }

        /// <summary>
        /// Gets or sets the remaining days.
        /// </summary>
        /// <value>The remaining days.</value>
        [JsonProperty("totalRemainingDays")]
        public float RemainingDays { get; set; }

        /// <summary>
        /// Gets or sets the holiday schedule.
        /// </summary>
        /// <value>The holiday schedule.</value>
        public string HolidaySchedule { get; set; }

        /// <summary>
        /// Gets or sets the type of the unit.
        /// </summary>
        /// <value>The type of the unit.</value>
        [JsonProperty("unitType")]
        public string UnitType { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>The year.</value>
        [SQLite.PrimaryKey]
        [JsonProperty("absenceEntitlementYear")]
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty("absenceEntitlementType")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        [JsonProperty("absenceEntitlementStartDate")]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        [JsonProperty("absenceEntitlementEndDate")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>The create date.</value>
        [JsonProperty("createDate")]
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the edit date.
        /// </summary>
        /// <value>The edit date.</value>
        [JsonProperty("editDate")]
        public DateTime? EditDate { get; set; }
    }
}
