/*
 * Reads a move price and a move requester from a rule-engine template, seeds the renewal price
 * from the move price, and zeroes the prices when no order id is set.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata
{
  using Fenmetor.BribeTec.Common.BusinessRuleEngine;

  public class BreMoveWithinThisCentreMetadata : BreAmendAgreementBaseMetadata
  {
    public BreMoveWithinThisCentreMetadata(BreTemplateDto dto)
      : base(dto) { }

    public BreCurrencyFieldProperty MovePrice { get; set; }

    public BreIntFieldProperty MoveRequester { get; set; }

    protected override void Init(BreTemplateDto dto)
    {
      if (dto == null) return;

      base.Init(dto);

      this.MoveRequester = new BreIntFieldProperty(dto.TryGetProperty("MoveRequester"));
      this.MovePrice = new BreCurrencyFieldProperty(dto.TryGetProperty("MovePrice"), this.Agreement?.Currency,
        this.Agreement?.NumberOfDecimals ?? 2);

      // This copy happens before the zeroing below, so RenewalPrice keeps the template's move
      // price even when MovePrice is then reset to 0.
      this.RenewalPrice.CurrentValue = this.MovePrice.CurrentValue;

      //clear override price for licences to edit
      if (string.IsNullOrEmpty(this.OrderId.CurrentValue))
      {
        this.MovePrice.CurrentValue = 0M;
        this.OverridePrice.CurrentValue = 0M;
      }
    }
  }
}
