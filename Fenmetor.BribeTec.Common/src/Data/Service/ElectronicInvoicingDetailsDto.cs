/*
 * Holds the electronic invoicing settings for one country, keyed in SQLite by country ISO code,
 * and owns that country's list of invoicing types.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class ElectronicInvoicingDetailsDto
    {
        [PrimaryKey, JsonProperty("countryISOCode")]
        public string CountryISOCode { get; set; }

        [JsonProperty("isMandatory")]
        public bool IsMandatory { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Joins to ElectronicInvoicingTypeDto rows through their
        /// ElectronicInvoiceDetailsCountryIsoCode column. CascadeOperation.All makes the
        /// SQLiteNetExtensions cascading reads, inserts and deletes carry the types along.
        /// </summary>
        [OneToMany("ElectronicInvoiceDetailsCountryIsoCode", CascadeOperations = CascadeOperation.All), JsonProperty("types")]
        public IEnumerable<ElectronicInvoicingTypeDto> Types { get; set; }
    }
}
