/*
 * Builds a product type from a BreRelationshipDto, the same source that RelationshipAgreement and
 * ProductVariantType read. A null source gives null.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class ProductType
    {
        public int ProductTypeId { get; set; }
        public string ProductTypeName { get; set; }

        /// <summary>
        /// Copies only the product type id and name and ignores the rest of the source.
        /// </summary>
        public static ProductType FromDto(BreRelationshipDto source)
        {
            if (source == null)
            {
                return null;
            }

            var data = new ProductType()
            {
               ProductTypeId  = source.ProductTypeId, 
               ProductTypeName = source.ProductTypeName,
               
            };

            return data;
        }
    }
}
