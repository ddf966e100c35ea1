using Newtonsoft.Json;
using SQLite;
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Employee position.
    /// </summary>
    public class EmployeePosition
    {
        /// <summary>
        /// Id.
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey]
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Employee number.
        /// </summary>
        /// <value>The employee number.</value>
        [JsonProperty("internalUserId")]
        public string EmployeeNumber { get; set; }

        /// <summary>
        /// Utc time.
        /// </summary>
        /// <value>The time in UTC.</value>
        [JsonProperty("seenTime")]
        public DateTime Utc { get; set; }

        /// <summary>
        /// Longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude { get; set; }

        /// <summary>
        /// Latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude { get; set; }
    }
}
