/*
 * Describes one electronic invoicing type of a country. It is a child of
 * ElectronicInvoicingDetailsDto and the parent of its extended data fields, and is mapped for both
 * JSON and SQLite.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ElectronicInvoicingTypeDto
    {
        [PrimaryKey, JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// This column has no JsonProperty. It holds the parent's CountryISOCode and is the column
        /// ElectronicInvoicingDetailsDto.Types joins on.
        /// </summary>
        [ForeignKey(typeof(ElectronicInvoicingDetailsDto))]
        public string ElectronicInvoiceDetailsCountryIsoCode { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("extendedDataKey")]
        public string ExtendedDataKey { get; set; }

        [JsonProperty("isDefaultForCountry")]
        public bool IsDefaultForCountry { get; set; }

        [JsonProperty("isDefaultForForeignCountry")]
        public bool IsDefaultForForeignCountry { get; set; }

        /// <summary>
        /// Cascades all operations to the field rows whose ElectronicInvoiceTypeId equals this Id.
        /// </summary>
        [OneToMany("ElectronicInvoiceTypeId", CascadeOperations = CascadeOperation.All), JsonProperty("extendedDataFields")]
        public IEnumerable<ElectronicInvoicingExtendedDataFieldsDto> ExtendedDataFields { get; set; }
    }
}
