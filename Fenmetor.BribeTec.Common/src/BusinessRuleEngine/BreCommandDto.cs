/*
 * Maps a named command and the name of its dependency, both read from business rule engine JSON.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreCommandDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dependency")]
        public string Dependency { get; set; }
    }
}
