/*
 * Holds a relationship agreement read from a BreRelationshipDto: name, date range, product type
 * and variant, an optional price and its currency. NumberOfDecimals derives a display precision
 * from the CurrencyFormatting pattern.
 */
using Fenmetor.BribeTec.Common.Data.Service;
using System;
using System.Linq;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class RelationshipAgreement
    {
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ProductTypeId { get; set; }
        public int? ProductVariantId { get; set; }
        public decimal? Price { get; set; }
        public string CurrencyFormatting { get; set; }
        public Currency Currency { get; set; }

        /// <summary>
        /// Returns the length of the text between the first and second dots of CurrencyFormatting.
        /// For example, "#,##0.00" splits into "#,##0" and "00", giving 2, and "0.000" gives 3. A
        /// trailing dot gives 0, while a null format or one with no dot falls back to 2.
        /// </summary>
        public int NumberOfDecimals
        {
            get
            {
                string[] splittedFormatting = CurrencyFormatting?.Split('.');
                return splittedFormatting?.ElementAtOrDefault(1)?.Length ?? 2;
            }
        }

        public static RelationshipAgreement FromDto(BreRelationshipDto source)
        {
            if (source == null)
            {
                return null;
            }

            var data = new RelationshipAgreement()
            {
                Name = source.Name,
                StartDate = source.StartDate,
                EndDate = source.EndDate,
                ProductTypeId = source.ProductTypeId,
                Price = source.Price,
                CurrencyFormatting =  source.CurrencyFormatting,
                Currency = source.Currency,
                ProductVariantId = source.ProductVariantId
            };

            return data;
        }
    }
}
