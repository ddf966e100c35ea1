/*
 * Adds no members and forwards the template straight to the base CRM metadata constructor.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
  using Fenmetor.BribeTec.Common.BusinessRuleEngine;

  public class BreChangeProductMetadata : BreAmendAgreementBaseCrmMetadata
  {
    public BreChangeProductMetadata(BreTemplateDto dto)
      : base(dto)
    {
    }
  }
}
