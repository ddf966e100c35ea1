/*
 * Wraps a BRE template as CRM-based amendment metadata, passing it to the base constructor and
 * adding no behaviour of its own.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class BreUpgradeDowngradeProductMetadata : BreAmendAgreementBaseCrmMetadata
    {
        public BreUpgradeDowngradeProductMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }
    }
}
