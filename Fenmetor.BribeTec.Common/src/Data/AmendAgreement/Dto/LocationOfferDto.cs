/*
 * Describes an offer available at a location. It holds the offer's id, product type, all-inclusive
 * and month-to-month flags, whether it shows on the agreement, and one flag per sale type.
 * LocationOffer.FromDto copies every field into the domain type.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto
{
    public class LocationOfferDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("productTypeId")]
        public int ProductTypeId { get; set; }
        [JsonProperty("isAllInclusive")]
        public bool IsAllInclusive { get; set; }
        [JsonProperty("isMonthToMonth")]
        public bool IsMonthToMonth { get; set; }
        [JsonProperty("displayOnAgreement")]
        public bool DisplayOnAgreement { get; set; }
        [JsonProperty("saleTypeNew")]
        public bool SaleTypeNew { get; set; }
        [JsonProperty("saleTypeRenewal")]
        public bool SaleTypeRenewal { get; set; }
        [JsonProperty("saleTypInternalMove")]
        public bool SaleTypeInternalMove { get; set; }
        [JsonProperty("saleTypeExpansion")]
        public bool SaleTypeExpansion { get; set; }
    }
}
