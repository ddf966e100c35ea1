/*
 * Describes a catalogue service read from JSON. ServiceItemOption holds its flags, read from the
 * nested "options" object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// Option flags for a ServiceItem. The JSON key "isIT" maps to the property IsiT.
    /// </summary>
    [JsonObject("Option")]
    public class ServiceItemOption
    {
        [JsonProperty("isIT")]
        public bool IsiT { get; set; }

        [JsonProperty("isSystem")]
        public bool IsSystem { get; set; }

        [JsonProperty("isTelecom")]
        public bool IsTelecom { get; set; }

        [JsonProperty("isWebBookable")]
        public bool IsWebBookable { get; set; }

        /// <summary>
        /// IsOneOff and IsRecurring are separate flags, so nothing here stops both, or neither,
        /// being true.
        /// </summary>
        [JsonProperty("isOneOff")]
        public bool IsOneOff { get; set; }

        [JsonProperty("isRecurring")]
        public bool IsRecurring { get; set; }
    }

    public class ServiceItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("invoiceDescription")]
        public string InvoiceDescription { get; set; }

        /// <summary>
        /// CategoryId is a string, although ServiceCategory.Id is an int, so matching the two needs
        /// a conversion.
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty("links")]
        public List<Link> Links { get; set; }

        [JsonProperty("options")]
        public ServiceItemOption Options { get; set; }
    }
}
