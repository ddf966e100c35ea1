using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Employee absence.
    /// </summary>
    public class EmployeeAbsence
    {
        /// <summary>
        /// Id.
        /// </summary>
        /// <value>The id.</value>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Employee id.
        /// </summary>
        /// <value>The employee id.</value>
        [JsonProperty("internalUserId")]
        public string EmployeeId { get; set; }

        /// <summary>
        /// Query absence for the given year.
        /// </summary>
        /// <value>The absence set id.</value>
        [JsonProperty("absenceSetId")]
        public string AbsenceSetId { get; set; }

        /// <summary>
        /// Types of absences. This id could be fetched from above using references.
        /// </summary>
        /// <value>The absence type id.</value>
        [JsonProperty("absenceTypeId")]
        public string AbsenceTypeId { get; set; }

        /// <summary>
        /// Reason code details are available under absenceRequestReason in references.
        /// </summary>
        /// <value>The absence reason id.</value>
        [JsonProperty("absenceReasonId")]
        [Reference("AbsenceRequestReason", "AbsenceReason")]
        public string AbsenceReasonId { get; set; }

        /// <summary>
        /// Absence reason.
        /// </summary>
        /// <value>The absence reason.</value>
        [JsonIgnore]
        public PublicKeyValuePair AbsenceReason { get; set; }

        /// <summary>
        /// Status code details are available under absenceRequestStatuses in references.
        /// </summary>
        /// <value>The absence status id.</value>
        [JsonProperty("absenceStatusId")]
        [Reference("AbsenceRequestStatus", "AbsenceStatus")]
        public string AbsenceStatusId { get; set; }

        /// <summary>
        /// Absence status.
        /// </summary>
        /// <value>The absence status.</value>
        [JsonIgnore]
        public PublicKeyValuePair AbsenceStatus { get; set; }

        /// <summary>
        /// Start date of the abscence.
        /// </summary>
        /// <value>The start date.</value>
        [JsonProperty("absenceStartDate")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date of the abscence.
        /// </summary>
        /// <value>The end date.</value>
        [JsonProperty("absenceEndDate")]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// CreateDate of the abscence.
        /// </summary>
        /// <value>The create date.</value>
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Total absence days.
        /// </summary>
        /// <value>The total absence days.</value>
        [JsonProperty("totalAbsenceDays")]
        public float TotalAbsenceDays { get; set; }

        /// <summary>
        /// Total absence Hours.
        /// </summary>
        /// <value>The total absence hours.</value>
        [JsonProperty("totalAbsenceHours")]
        public float TotalAbsenceHours { get; set; }

        /// <summary>
        /// Absence daily duration.
        /// </summary>
        /// <value>The day details.</value>
        [JsonProperty("absenceDailyDuration")]
        public List<EmployeeAbsenceDays> DayDetails { get; set; }
    }
}
