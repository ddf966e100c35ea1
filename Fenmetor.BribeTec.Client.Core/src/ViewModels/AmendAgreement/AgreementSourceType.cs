namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Source sent as OrderDto.AgreementSourceId when a terminated agreement is renewed: a direct
    /// new booking, the same number as AgreementSourceId.NewBooking.
    /// </summary>
    public enum AgreementSourceType
    {
        Direct = 1
    }
}
