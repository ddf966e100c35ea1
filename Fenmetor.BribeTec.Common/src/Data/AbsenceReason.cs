/*
 * Stores an absence reason as a SQLite row keyed by LocalId, separate from the required Id. It
 * links one-to-many to absence requests through their LocalReasonId column, and the JSON
 * "description" field fills Name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    public class AbsenceReason
    {
        public AbsenceReason()
        {
            // Starts empty rather than null, so a new reason can be enumerated or added to before
            // it is stored.
            AbsenceRequests = new List<AbsenceRequest>();
        }

        [PrimaryKey]
        public string LocalId { get; set; }

        [NotNull]
        public string Id { get; set; }

        public string ReasonCode { get; set; }

        public string Type { get; set; }

        [JsonProperty("description")]
        [NotNull]
        public string Name { get; set; }

        public string EntitlementType { get; set; }

        [OneToMany(foreignKey: "LocalReasonId")]
        public List<AbsenceRequest> AbsenceRequests { get; set; }
    }
}
