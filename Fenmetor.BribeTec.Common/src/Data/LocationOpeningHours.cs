/*
 * Stores one named opening and closing time for a location, read from JSON and kept as a SQLite
 * row. Its LocationId matches the Id of the Location that lists it in OpeningHours.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
    public class LocationOpeningHours
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }

        [ForeignKey(typeof(Location)), JsonProperty("locationNumber")]
        public string LocationId { get; set; }

        /// <summary>
        /// Filled from LocationId by the relationship helpers and hidden from JSON so that
        /// serialising it never loops back.
        /// </summary>
        [JsonIgnore, ManyToOne("LocationId")]
        public Location Location { get; set; }

        public DateTime OpeningTime { get; set; }
        public DateTime ClosingTime { get; set; }
    }
}
