namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Where an order's agreement came from (OrderDto.AgreementSourceId). ReBook is the 2 that the
    /// upcoming-renewal order also sends.
    /// </summary>
    public enum AgreementSourceId
    {
        NewBooking = 1,
        ReBook = 2
    }
}
