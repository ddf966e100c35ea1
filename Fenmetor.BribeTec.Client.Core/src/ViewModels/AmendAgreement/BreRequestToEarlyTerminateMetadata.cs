/*
 * Wraps a BRE template as agreement amendment metadata, passing it to the base constructor and
 * adding no behaviour of its own.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class BreRequestToEarlyTerminateMetadata : BreAmendAgreementBaseMetadata
    {
        public BreRequestToEarlyTerminateMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }
    }
}
