/*
 * Wraps a relationship's onSelect event as a list of BrePropertyDto entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreEventsDto
    {
        [JsonProperty("onSelect")]
        public IEnumerable<BrePropertyDto> OnSelect { get; set; }
    }
}
