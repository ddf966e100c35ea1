/*
 * Describes an external call that a template depends on: its name, endpoint, HTTP verb, and the
 * parameter names it must or may receive. BreTemplateDto lists these under "dependencies".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreDependencyDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty("httpVerb")]
        public string HttpVerb { get; set; }

        [JsonProperty("requiredParameters")]
        public IEnumerable<string> RequiredParameters { get; set; }

        [JsonProperty("optionalParameters")]
        public IEnumerable<string> OptionalParameters { get; set; }
    }
}
