/*
 * Status report of a background job, read from JSON. The generic subclass adds a typed result read
 * from the result key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class JobStatus
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }
        /// <summary>
        /// The timestamp is kept as text, and nothing here parses it.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
        [JsonProperty("messageBody")]
        public string MessageBody { get; set; }
        [JsonProperty("correlatedEntityId")]
        public string CorrelatedEntityId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("messages")]
        public IEnumerable<string> Messages { get; set; }
    }

    public class JobStatus<TResult> : JobStatus
    {
        [JsonProperty("result")]
        public TResult Result { get; set; }
    }
}
