/*
 * Pairs a system name with an identifier from that system. In SQLite each pair gets an
 * auto-incremented Id and belongs to one ServiceRequest.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ExternalReference
    {
        [JsonPropertyAttribute("systemName")]
        public string SystemName { get; set; }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }


        /// <summary>
        /// JsonIgnore keeps Id, ServiceRequestId and ServiceRequest out of JSON, so these three
        /// exist only locally.
        /// </summary>
        [JsonIgnore, PrimaryKey, AutoIncrement] public int Id { get; set; }
        [JsonIgnore, ForeignKey(typeof(ServiceRequest))]
        public string ServiceRequestId { get; set; }
        [JsonIgnore, ManyToOne("ServiceRequestId", CascadeOperations = CascadeOperation.All)]
        public ServiceRequest ServiceRequest { get; set; }


    }
}
