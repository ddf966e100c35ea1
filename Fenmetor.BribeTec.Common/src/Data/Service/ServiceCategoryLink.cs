/*
 * Link holding href and rel values, built on ObservableObject; its setters raise no change notices
 * themselves.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    [JsonObject(Title = "link")]
    public class ServiceCategoryLink : ObservableObject
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("rel")]
        public string Rel { get; set; }
    }
}
