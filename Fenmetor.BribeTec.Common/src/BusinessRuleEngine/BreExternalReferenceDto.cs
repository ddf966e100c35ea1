/*
 * Pairs a system name with an identifier; templates and relationships each carry a list of these.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreExternalReferenceDto
    {
        [JsonProperty("systemName")]
        public string SystemName { get; set; }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }
    }
}
