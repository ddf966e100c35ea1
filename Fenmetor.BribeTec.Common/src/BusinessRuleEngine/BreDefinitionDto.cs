/*
 * Holds the descriptive header of a business rule engine template. It carries identifiers, product
 * and location codes, category and item type as JSON-mapped strings, plus one discount flag.
 * BreTemplateDto holds it under its "definition" key.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreDefinitionDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// This is a string here, whereas BreRelationshipDto reads the same "productTypeId" key
        /// into an int.
        /// </summary>
        [JsonProperty("productTypeId")]
        public string ProductTypeId { get; set; }

        [JsonProperty("productDescription")]
        public string ProductDescription { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("isDiscountable")]
        public bool IsDiscountable { get; set; }

        [JsonProperty("itemType")]
        public string ItemType { get; set; }

        [JsonProperty("recurringTypeId")]
        public string RecurringTypeId { get; set; }
    }
}
