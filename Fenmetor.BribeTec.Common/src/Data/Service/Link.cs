using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    //The JSON for a link in the api looks like this:
    //"rel": "TRANSACTION_PAYMENTS",
    //"href": "api/v1/sales/2630192081?pageSize=10&startIndex=0&showIrrelevantTransactions=false"
    public class Link
    {
        /// <summary>
        /// Unknown rel strings fail enum conversion during deserialization.
        /// </summary>
        [JsonProperty("rel")]
        public RelEnum Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Local flag only, never serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsLink { get; set; }
    }
}
