/*
 * Metadata for the CRM amend-agreement screen. It extends the shared metadata with product type,
 * description and product name fields, and with the product types and variant types taken from the
 * template's relationships. The variant relationships are split in two: the one whose id matches
 * the agreement's variant supplies the current variant name, and the rest become the list of other
 * variants to choose from. The renewal price is set here in the agreement's currency.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
    public class BreAmendAgreementBaseCrmMetadata : BreAmendAgreementBaseCommonMetadata
    {
        public BreAmendAgreementBaseCrmMetadata(BreTemplateDto dto) : base(dto)
        {
        }

        public string CurrentProductVariantTypeName { get; set; }
        public BreStringFieldProperty ProductType { get; set; }
        public IEnumerable<ProductType> ProductTypes { get; set; }
        public IEnumerable<ProductVariantType> ProductVariantTypes { get; set; }
        public BreStringFieldProperty Description { get; set; }
        public BreStringFieldProperty ProductName { get; set; }

        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
                return;
            // The base Init must run first, because the variant filters below compare against
            // Agreement, which the base sets.
            base.Init(dto);

            if (dto.Relationships != null)
            {
                // Example: variant relationships with ids 1, 2 and 3 and an agreement variant id
                // of 2 give the name of variant 2 here, and variants 1 and 3 below.
                CurrentProductVariantTypeName = dto.Relationships?.Where(x => x.RelationshipType == "ProductVariantType")
                    ?.FirstOrDefault(x => x?.ProductVariantId == Agreement.ProductVariantId)?.ProductVariantName;
                // These LINQ queries are deferred, so the relationships are filtered again each
                // time the sequences are enumerated.
                ProductVariantTypes = dto.Relationships?.Where(x => x.RelationshipType == "ProductVariantType")
                    ?.Where(x => x?.ProductVariantId != Agreement.ProductVariantId)?.Select(ProductVariantType.FromDto);
                ProductTypes = dto.Relationships?.Where(x => x.RelationshipType == "ProductType")?.Select(Fenmetor.BribeTec.Common.Data.AmendAgreement.ProductType.FromDto);
            }

            ProductType = new BreStringFieldProperty(dto.TryGetProperty("ProductType"));
            Description = new BreStringFieldProperty(dto.TryGetProperty("Description"));
            ProductName = new BreStringFieldProperty(dto.TryGetProperty("ProductName"));
            // The currency and decimals come from the agreement; when Agreement?.NumberOfDecimals
            // yields null, for example when no booking was found, two decimals are used.
            RenewalPrice = new BreCurrencyFieldProperty(dto.TryGetProperty("RenewalPrice"), Agreement?.Currency, Agreement?.NumberOfDecimals ?? 2);
        }
    }
}
