/*
 * Describes one field of a template: its labels, type, currency, visibility, editability, display
 * order and formatting, plus string dictionaries for events, rules, values and options. Field
 * property classes read it during Init. BreTimeFieldProperty calls TryGetRule with the keys
 * "minValue" and "maxValue", and BreDecimalProperty and BreIntProperty call TryGetValue with the
 * key "current".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BrePropertyDto
    {
        /// <summary>
        /// The explicit parameterless constructor lets JSON deserialization and object initializers
        /// create an empty instance.
        /// </summary>
        public BrePropertyDto()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("unitType")]
        public string UnitType { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("isVisible")]
        public bool IsVisible { get; set; }

        [JsonProperty("isEditable")]
        public bool IsEditable { get; set; }

        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("formatting")]
        public string Formatting { get; set; }

        /// <summary>
        /// A list of events mapped to commands
        /// </summary>
        [JsonProperty("events")]
        public Dictionary<string, string> Events { get; set; }

        [JsonProperty("rules")]
        public Dictionary<string, string> Rules { get; set; }

        [JsonProperty("values")]
        public Dictionary<string, string> Values { get; set; }

        [JsonProperty("options")]
        public Dictionary<string, string> Options { get; set; }
    }
}
