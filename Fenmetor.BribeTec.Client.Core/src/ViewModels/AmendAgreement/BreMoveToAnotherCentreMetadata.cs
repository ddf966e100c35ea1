/*
 * Wraps a BRE template as CRM-based amendment metadata, passing it to the base constructor and
 * adding no behaviour of its own.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class BreMoveToAnotherCentreMetadata : BreAmendAgreementBaseCrmMetadata
    {
        public BreMoveToAnotherCentreMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }
    }
}
