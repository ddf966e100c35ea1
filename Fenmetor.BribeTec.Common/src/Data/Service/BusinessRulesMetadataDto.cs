/*
 * Item metadata for a business-rules engine and the UI built from it: a definition, external
 * references, UI field descriptions with validation rules and events, HTTP dependencies and named
 * commands. The root type implements IBusinessRuleEngineTemplate, and its four JsonIgnore helper
 * properties each return the Identifier of the first external reference whose SystemName matches
 * exactly. For example, with references [{SystemName "Titan/Service/CategoryID", Identifier
 * "42"}], CategoryId is "42" and InventoryId is null; a null list also yields null. UI fields nest
 * through OnSelect events, so a field tree can be any depth.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Billing;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class BusinessRulesMetadataDto : IBusinessRuleEngineTemplate
    {
        [JsonProperty("businessRulesEnginePrerequisites")]
        public IEnumerable<string> BusinessRulesEnginePrerequisites { get; set; }
        
        /// <summary>
        /// The definition needed to create the ItemDefinition->Template and ItemSelection
        /// </summary>
        [JsonProperty("definition")]
        public Definition Definition { get; set; }

        /// <summary>
        /// The external reference needed to create the ItemDefinition->Template
        /// </summary>
        [JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }

        /// <summary>
        /// A list of the UI elements needed to create the UI in the local apps, this is mapped to ItemDefinition
        /// </summary>
        [JsonProperty("properties")]
        public UiFieldDto[] UiFieldDto { get; set; }

        /// <summary>
        /// A list of Endpoint that Dependencies need in order to work by the proper User
        /// </summary>
        [JsonProperty("dependencies")]
        public IEnumerable<Dependency> Dependencies { get; set; }

        /// <summary>
        /// Relationships and Commands carry no summary; both are deserialized as given and stay
        /// null when the JSON omits them.
        /// </summary>
        [JsonProperty("relationships")]
        public IEnumerable<RelationshipBooking> Relationships { get; set; }
        
        [JsonProperty("commands")]
        public IEnumerable<MetadataCommand> Commands { get; set; }

        /// <summary>
        /// a helper property used for a filter expression
        /// </summary>
        [JsonIgnore]
        public string InventoryId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Inventory/InventoryID")?.Identifier;
        /// <summary>
        /// a helper property used for a filter expression
        /// </summary>

        [JsonIgnore]
        public string ServicePriceVersion => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Service/ServicePriceVersion")?.Identifier;
        /// <summary>
        /// a helper property used for a filter expression
        /// </summary>
        [JsonIgnore]
        public string CategoryId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Service/CategoryID")?.Identifier;
        /// <summary>
        /// a helper property used for a filter expression
        /// </summary>
        [JsonIgnore]
        public string ServicePriceId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Service/ServicePriceID")?.Identifier;
    }

    public class Definition
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("productDescription")]
        public string ProductDescription { get; set; }

        /// <summary>
        /// LocationNumber here is a string, whereas BusinessLoungeVisitDto carries it as an int, so
        /// values moving between the two need converting.
        /// </summary>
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


    /// <summary>
    /// One UI field description; the array of these is exposed on BusinessRulesMetadataDto as
    /// UiFieldDto under the JSON name "properties".
    /// </summary>
    public class UiFieldDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("rules")]
        public Rules UiFieldRules { get; set; }

        [JsonProperty("isVisible")]
        public bool IsVisible { get; set; }

        [JsonProperty("isEditable")]
        public bool IsEditable { get; set; }

        /// <summary>
        /// DisplayOrder is a plain int, so fields that omit it all read as 0 and sort together.
        /// </summary>
        [JsonProperty("displayOrder")]
        public int DisplayOrder { get; set; }

        [JsonProperty("events")]
        public Events Events { get; set; }

        /// <summary>
        /// The JSON object "values" holds the field's current value under "current", read through
        /// EditValue.Value.
        /// </summary>
        [JsonProperty("values")]
        public EditValue EditValue { get; set; }

        [JsonProperty("unitType")]
        public string UnitType { get; set; }

        [JsonProperty("formatting")]
        public string Formatting { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("options")]
        public Dictionary<string, string> Options { get; set; }
    }
    
    /// <summary>
    /// Holds the current value as a string whatever the field Type is, so callers convert it
    /// themselves.
    /// </summary>
    public class EditValue
    {
        [JsonProperty("current")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Validation limits for one field. MinValue and MaxValue are strings, so numeric bounds must
    /// be parsed by the caller; MinLength and MaxLength are nullable, so null tells an absent limit
    /// apart from 0.
    /// </summary>
    public class Rules
    {
        [JsonProperty("required")] public bool Required { get; set; }

        [JsonProperty("defaultValue")] public string DefaultValue { get; set; }

        [JsonProperty("minValue")] public string MinValue { get; set; }

        [JsonProperty("maxValue")] public string MaxValue { get; set; }

        [JsonProperty("minLength")] public int? MinLength { get; set; }

        [JsonProperty("maxLength")] public int? MaxLength { get; set; }

        [JsonProperty("localValidation")] public string LocalValidation { get; set; }

        [JsonProperty("isDistinct")]
        public bool IsDistinct { get; set; }
    }

    public class Events
    {
        [JsonProperty("onChange")]
        public string OnChange { get; set; }

        /// <summary>
        /// OnSelect holds further UiFieldDto entries, each of which may have its own Events, so
        /// code walking it must recurse; OnChange by contrast is a single string.
        /// </summary>
        [JsonProperty("onSelect")]
        public List<UiFieldDto> OnSelect { get; set; }
    }

    /// <summary>
    /// Describes an HTTP call: endpoint and verb as strings, parameter names split into required
    /// and optional, and target names; nothing here builds or sends the request.
    /// </summary>
    public class Dependency
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty("httpVerb")]
        public string HttpVerb { get; set; }

        [JsonProperty("requiredParameters")]
        public string[] RequiredParameters { get; set; }

        [JsonProperty("optionalParameters")]
        public string[] OptionalParameters { get; set; }

        [JsonProperty("target")]
        public string[] Target { get; set; }
    }

    /// <summary>
    /// JsonObject("Command") sets the type's JSON contract id to Command, which differs from the C#
    /// name; the list of these is read from "commands".
    /// </summary>
    [JsonObject("Command")]
    public class MetadataCommand
    {
        [JsonProperty("name")] 
        public string Name { get; set; }

        /// <summary>
        /// Dependency is a plain string, not a Dependency instance, so resolving it is left to the
        /// caller.
        /// </summary>
        [JsonProperty("dependency")] 
        public string Dependency { get; set; }
    }
}
