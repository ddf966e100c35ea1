/*
 * Builds a product variant from a BreRelationshipDto, keeping its product type id, variant id and
 * name.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using System.Collections.Generic;
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class ProductVariantType
    {
        public int ProductTypeId { get; set; }
        public int ProductVariantId { get; set; }
        public string ProductVariantName { get; set; }

        public static ProductVariantType FromDto(BreRelationshipDto source)
        {
            if (source == null)
            {
                return null;
            }

            // GetValueOrDefault turns a missing variant id into 0, so a result of 0 can mean
            // either no variant or variant 0. RelationshipAgreement keeps the id nullable instead.
            var data = new ProductVariantType()
            {
                ProductTypeId = source.ProductTypeId,
                ProductVariantId = source.ProductVariantId.GetValueOrDefault(),
                ProductVariantName = source.ProductVariantName,
            };

            return data;
        }
    }
}
