/*
 * Metadata for the standard amend-agreement screens, such as the upcoming-renewal view model. On
 * top of the shared dates and agreement, it reads the flags, prices, occupants and inventory
 * fields from the template properties. It also reads the commission terms, per-product
 * configurations and location offers from the template's relationships. All currency fields use
 * the agreement's currency and decimal count, falling back to two decimals. The amend flag is
 * taken from the template only when the template gives it a value.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.BusinessRuleEngine.PropertyDefinition;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
    public class BreAmendAgreementBaseMetadata : BreAmendAgreementBaseCommonMetadata
    {
        public BreAmendAgreementBaseMetadata(BreTemplateDto dto) : base(dto)
        {
        }
        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
                return;
            // The base Init runs first, so Agreement is available for the currency settings below.
            base.Init(dto);

            IsCentrallyRenewed = new BreBoolProperty(dto.TryGetProperty("CentrallyRenewed"));
            IsMonthToMonth = new BreBoolFieldProperty(dto.TryGetProperty("MonthToMonth"));
            IsAllInclusive = new BreBoolFieldProperty(dto.TryGetProperty("AllInclusive"));
            RenewalPrice = new BreCurrencyFieldProperty(dto.TryGetProperty("RenewalPrice"), Agreement?.Currency, Agreement?.NumberOfDecimals ?? 2);
            OverridePrice = new BreCurrencyFieldProperty(dto.TryGetProperty("OverridePrice"), Agreement?.Currency, Agreement?.NumberOfDecimals ?? 2);
            NumberOfOccupants = new BreIntFieldProperty(dto.TryGetProperty("Occupants"));
            Inventory = new BreStringFieldProperty(dto.TryGetProperty("Inventory"));
            // This is a deferred query, so the commission terms are rebuilt on each enumeration,
            // unlike LocationOffers, which is turned into a list at once.
            CommissionTerms = dto.Relationships?.Where(x => x.RelationshipType == "CommissionTerm")
                ?.Select(x => CommissionTerm.FromDto(x));
            CommissionTermsCurrencyInfo = new BreCurrencyFieldProperty(dto.TryGetProperty("CommissionTerms"), Agreement?.Currency, Agreement?.NumberOfDecimals ?? 2);
            OrderId = new BreStringProperty(dto.TryGetProperty("OrderID"));
            RenewalListPrice = new BreDecimalProperty(dto.TryGetProperty("RenewalListPrice"));
            // Only the first "OsaConfiguration" relationship is read, and its keys must be unique,
            // because ToDictionary throws on a duplicate key; the result is null when no such
            // relationship exists.
            ProductOsaConfigurations = dto.Relationships
                ?.FirstOrDefault(x => x.RelationshipType == "OsaConfiguration")?.ProductOsaConfigurations?.ToDictionary(x => x.Key,
                    x => OsaConfiguration.FromDto(x.Value));
            // The offers are taken from the first relationship that has a non-null offer list,
            // whatever its type; the result is null when no relationship has one.
            LocationOffers = dto?.Relationships?.FirstOrDefault(x => x.LocationOffers != null)?.LocationOffers.Select(x => LocationOffer.FromDto(x)).ToList();

            // CanAmend is overwritten only when the template's "CanAmend" property has a value;
            // otherwise it keeps its current value, which is false unless something set it.
            var canAmend = new BreBoolProperty(dto.TryGetProperty("CanAmend"));
            if (canAmend != null && canAmend.CurrentValue.HasValue)
            {
                CanAmend = canAmend.CurrentValue.Value;
            }
        }

        public BreBoolProperty IsCentrallyRenewed { get; set; }
        public BreStringFieldProperty Inventory { get; set; }
        public BreBoolFieldProperty IsMonthToMonth { get; set; }
        public BreCurrencyFieldProperty OverridePrice { get; set; }
        public BreIntFieldProperty NumberOfOccupants { get; set; }
        public BreBoolFieldProperty IsAllInclusive { get; set; }
        public BreDecimalProperty RenewalListPrice { get; set; }
        public Dictionary<int, OsaConfiguration> ProductOsaConfigurations { get; set; }
        public IEnumerable<LocationOffer> LocationOffers { get; set; }
        public IEnumerable<CommissionTerm> CommissionTerms { get; set; }
        public BreCurrencyFieldProperty CommissionTermsCurrencyInfo { get; set; }
    }
}
