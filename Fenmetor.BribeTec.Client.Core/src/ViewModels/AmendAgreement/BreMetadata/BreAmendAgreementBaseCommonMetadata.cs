/*
 * Metadata shared by the amend-agreement screens, read from a business-rule template. It takes the
 * agreement from the first "Booking" relationship and wraps the template's start and end dates as
 * date fields. The renewal price, order id and amend flag are left for derived classes to fill in.
 */
using System.Linq;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
    public class BreAmendAgreementBaseCommonMetadata : BreMetadataBase
    {
        public BreAmendAgreementBaseCommonMetadata(BreTemplateDto dto) : base(dto)
        {
        }

        /// <summary>
        /// With a null template, Init returns before the base Init runs, so every property stays
        /// null or false.
        /// </summary>
        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
                return;
            base.Init(dto);

            // Only the first relationship of type "Booking" is used; if none exists, FromDto
            // receives null.
            Agreement = RelationshipAgreement.FromDto(dto?.Relationships?.FirstOrDefault(x => x.RelationshipType == "Booking"));
            StartDate = new BreDateTimeFieldProperty(dto.TryGetProperty("StartDate"));
            EndDate = new BreDateTimeFieldProperty(dto.TryGetProperty("EndDate"));
        }

        public BreDateTimeFieldProperty StartDate { get; set; }
        public BreDateTimeFieldProperty EndDate { get; set; }
        public RelationshipAgreement Agreement { get; set; }
        public BreCurrencyFieldProperty RenewalPrice { get; set; }
        public BreStringProperty OrderId { get; set; }
        public bool CanAmend { get; set; }
    }
}
