/*
 * Wire form of an order activity: a display message, product instances and a creation time.
 * OrderActivity.FromDto converts it, mapping each ProductInstanceDto in turn.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class OrderActivityDto
    {
        [JsonProperty("displayMessage")]
        public string DisplayMessage { get; set; }
        [JsonProperty("productInstances")]
        public IEnumerable<ProductInstanceDto> ProductInstances { get; set; }
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }
    }
}
