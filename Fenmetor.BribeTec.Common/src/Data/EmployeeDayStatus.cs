using Newtonsoft.Json;
using SQLite;
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Employee day status.
    /// </summary>
    public class EmployeeDayStatus
    {
        /// <summary>
        /// Id.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// Employee number.
        /// </summary>
        /// <value>The employee number.</value>
        [JsonProperty("internalUserId")]
        public string EmployeeNumber { get; set; }

        /// <summary>
        /// Employee name.
        /// </summary>
        /// <value>The name of the employee.</value>
        [JsonProperty("modifiedBy")]
        public string EmployeeName { get; set; }

        /// <summary>
        /// Manager employee number.
        /// </summary>
        /// <value>The manager employee number.</value>
        [JsonProperty("internalManagerUserId")]
        public string ManagerEmployeeNumber { get; set; }

        /// <summary>
        /// Detail available under referenceData in reference.
        /// </summary>
        /// <value>The day status identifier.</value>
        [JsonProperty("dayStatusTypeId")]
        [Reference("DayStatusType", "DayStatus")]
        public string DayStatusId { get; set; }

        /// <summary>
        /// Confirmation status identifier.
        /// </summary>
        /// <value>The confirmation status identifier.</value>
        [JsonProperty("confirmationStatusId")]
        public string ConfirmationStatusId { get; set; }

        /// <summary>
        /// Createddate of the status.
        /// </summary>
        /// <value>The created date.</value>
        [JsonProperty("createDate")]
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Day status.
        /// </summary>
        /// <value>The day status.</value>
        [JsonIgnore]
        [Ignore]
        public PublicKeyValuePair DayStatus { get; set; }

        /// <summary>
        /// Timestamp of the status.
        /// </summary>
        /// <value>The timestamp.</value>
        [JsonProperty("timeStamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Status date.
        /// </summary>
        /// <value>The status date.</value>
        public DateTime StatusDate { get; set; }
    }
}
