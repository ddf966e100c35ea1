/*
 * Describes one extra data field that an electronic invoicing type asks for, with its key, label,
 * validation pattern, option and item limits, and mandatory flags. It is read from JSON and stored
 * in SQLite.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ElectronicInvoicingExtendedDataFieldsDto
    {
        [PrimaryKey, JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// This column is not in the JSON. It holds the owning type's id, which
        /// ElectronicInvoicingTypeDto.ExtendedDataFields uses as its one-to-many key.
        /// </summary>
        [JsonIgnore, ForeignKey(typeof(CustomerTypeMembershipDto))]
        public int ElectronicInvoiceTypeId { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("fieldName")]
        public string FieldName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Maps the JSON key regExp. It stores the pattern text only, and nothing here applies it.
        /// </summary>
        [JsonProperty("regExp")]
        public string RegexValidation { get; set; }

        [JsonProperty("useOption")]
        public bool UseOption { get; set; }

        [JsonProperty("maximumItems")]
        public int MaximumItems { get; set; }

        [JsonProperty("isMandatory")]
        public bool IsMandatory { get; set; }

        [JsonProperty("extendedDataIsOptionalWithVAT")]
        public bool ExtendedDataIsOptionalWithVAT { get; set; }
    }
}
