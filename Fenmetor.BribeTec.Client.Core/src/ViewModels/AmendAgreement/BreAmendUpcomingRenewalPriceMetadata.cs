/*
 * Builds upcoming-renewal price amendment metadata by running the base agreement setup on the
 * template, then moving the loaded end date back by one day.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class BreAmendUpcomingRenewalPriceMetadata : BreAmendAgreementBaseMetadata
    {
        public BreAmendUpcomingRenewalPriceMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }

        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
            {
                return;
            }

            base.Init(dto);

            var end = EndDate.CurrentValue;
            if (end != null)
            {
                // The shift applies only when an end date was loaded, so an end on the 31st
                // becomes the 30th; a null template skips setup entirely.
                EndDate.CurrentValue = EndDate?.CurrentValue?.AddDays(-1);
            }
        }
    }
}
