/*
 * Declares nothing beyond its base metadata and forwards the template straight to the base
 * constructor.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
  using Fenmetor.BribeTec.Common.BusinessRuleEngine;

  public class BreAmendUpcomingRenewalMetadata : BreAmendAgreementBaseMetadata
  {
    public BreAmendUpcomingRenewalMetadata(BreTemplateDto dto)
      : base(dto)
    {
    }
  }
}
