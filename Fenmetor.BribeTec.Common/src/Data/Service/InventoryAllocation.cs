/*
 * One allocation or unavailability period of an inventory item, read from JSON. Some values are
 * stored inside the external reference list, keyed by system name. SaleId, ProductFlags and
 * UnavailableEntityTypeId pull them out: SaleId looks them up on every read, while the other two
 * parse once and cache the result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class InventoryAllocation
    {
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("unavailableReason")]
        public string Reason { get; set; }

        [JsonProperty("saleStatusId")]
        [Reference("SaleStatus", "SaleStatus")]
        public int SaleStatusId { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair SaleStatus { get; set; }

        [JsonProperty("endSaleTypeId")]
        [Reference("SaleType", "SaleType")]
        public int EndSaleTypeId { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair SaleType { get; set; }

        [JsonProperty("terminationDate")]
        public DateTime TerminationDate { get; set; }

        private Products? _productFlags;
        private int? _type;

        /// <summary>
        /// Gives the identifier of the first reference whose system name equals
        /// Titan/Bookings/SaleId. It returns null when the list is null or has no such entry.
        /// </summary>
        [JsonIgnore]
        public string SaleId => ExternalReferences?.FirstOrDefault(x => x.SystemName.Equals("Titan/Bookings/SaleId"))?.Identifier;


        [JsonIgnore]
        public Products ProductFlags
        {
            get
            {
                // The value is parsed on first read only and cached in _productFlags. Later
                // changes to ExternalReferences are not picked up.
                if (!_productFlags.HasValue)
                {
                    // When the list is null, the entry is missing, or the text is neither a
                    // Products name nor a number, TryParse leaves f at its default of zero. That
                    // zero is cached too.
                    Enum.TryParse(ExternalReferences
                        ?.FirstOrDefault(x => x.SystemName.Equals("Titan/Bookings/ProductFlags"))?.Identifier,
                        out Products f);
                    _productFlags = f;
                }

                return _productFlags.GetValueOrDefault();
            }
        }

        [JsonProperty("externalReferenceIds")]
        public List<ExternalReference> ExternalReferences { get; set; }


        [JsonIgnore]
        public int UnavailableEntityTypeId
        {
            get
            {
                // Uses the same parse-once-and-cache pattern as ProductFlags. An identifier of "7"
                // gives 7, while a missing or non-numeric identifier gives 0, which is then stored
                // and returned on every later read.
                if (!_type.HasValue)
                {
                    int.TryParse(ExternalReferences
                        ?.FirstOrDefault(x => x.SystemName.Equals("Titan/Bookings/UnavailableEntityTypeId"))?.Identifier,
                        out int e);
                    _type = e;
                }

                return _type.GetValueOrDefault();

            }

        }
    }
}
