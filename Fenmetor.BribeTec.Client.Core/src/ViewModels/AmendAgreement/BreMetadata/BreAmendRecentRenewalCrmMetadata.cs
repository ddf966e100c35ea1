/*
 * Reads a month-to-month flag and an override price from a rule-engine template, on top of the
 * fields the base CRM metadata reads.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
  using Fenmetor.BribeTec.Common.BusinessRuleEngine;

  public class BreAmendRecentRenewalCrmMetadata : BreAmendAgreementBaseCrmMetadata
  {
    public BreAmendRecentRenewalCrmMetadata(BreTemplateDto dto)
      : base(dto) { }

    public BreBoolFieldProperty IsMonthToMonth { get; set; }

    public BreCurrencyFieldProperty OverridePrice { get; set; }

    protected override void Init(BreTemplateDto dto)
    {
      // A null template also skips base initialisation, which leaves both properties declared here
      // unset.
      if (dto == null) return;

      base.Init(dto);

      this.IsMonthToMonth = new BreBoolFieldProperty(dto.TryGetProperty("MonthToMonth"));
      // This runs after base.Init. If Agreement is null, the price gets no currency and falls back
      // to 2 decimals.
      this.OverridePrice = new BreCurrencyFieldProperty(dto.TryGetProperty("OverridePrice"), this.Agreement?.Currency,
        this.Agreement?.NumberOfDecimals ?? 2);
    }
  }
}
