/*
 * Root of a business rule engine template as read from JSON, and the input that
 * IBreMetadataFactory.CreateMetadata turns into metadata. It combines one definition with lists of
 * properties, dependencies, commands, relationships and external references. Any list whose key is
 * missing from the JSON stays null rather than empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreTemplateDto : IBusinessRuleEngineTemplate
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("definition")]
        public BreDefinitionDto Definition { get; set; }

        [JsonProperty("properties")]
        public IEnumerable<BrePropertyDto> Properties { get; set; }

        [JsonProperty("dependencies")]
        public IEnumerable<BreDependencyDto> Dependencies { get; set; }

        [JsonProperty("commands")]
        public IEnumerable<BreCommandDto> Commands { get; set; }

        [JsonProperty("relationships")]
        public IEnumerable<BreRelationshipDto> Relationships { get; set; }

        [JsonProperty("externalReferenceIds")]
        public IEnumerable<BreExternalReferenceDto> ExternalReferenceIds { get; set; }
    }
}
