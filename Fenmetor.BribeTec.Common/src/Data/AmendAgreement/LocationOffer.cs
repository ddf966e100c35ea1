/*
 * Domain copy of a location offer, built from LocationOfferDto by FromDto with a field-for-field
 * copy and no JSON attributes.
 */
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class LocationOffer
    {
        public int Id { get; set; }
        public int ProductTypeId { get; set; }
        public bool IsAllInclusive { get; set; }
        public bool IsMonthToMonth { get; set; }
        public bool DisplayOnAgreement { get; set; }
        /// <summary>
        /// One flag per sale type, so a single offer can allow several sale types at once.
        /// </summary>
        public bool SaleTypeNew { get; set; }
        public bool SaleTypeRenewal { get; set; }
        public bool SaleTypeInternalMove { get; set; }
        public bool SaleTypeExpansion { get; set; }


        /// <summary>
        /// Returns null for a null dto, so callers mapping optional data need no check of their
        /// own. Any other dto yields a new object with all nine properties copied.
        /// </summary>
        public static LocationOffer FromDto(LocationOfferDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new LocationOffer()
            {
                Id = dto.Id,
                ProductTypeId = dto.ProductTypeId,
                IsAllInclusive = dto.IsAllInclusive,
                IsMonthToMonth = dto.IsMonthToMonth,
                DisplayOnAgreement = dto.DisplayOnAgreement, 
                SaleTypeNew = dto.SaleTypeNew, 
                SaleTypeRenewal = dto.SaleTypeRenewal, 
                SaleTypeInternalMove = dto.SaleTypeInternalMove,
                SaleTypeExpansion = dto.SaleTypeExpansion
            };
        }
    }
}
