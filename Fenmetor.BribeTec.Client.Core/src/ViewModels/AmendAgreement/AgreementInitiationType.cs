namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Who asked for a move; the value is the requester choice and is sent as the order's
    /// AgreementSourceId, so it does not reuse the NewBooking and ReBook numbers.
    /// </summary>
    public enum AgreementInitiationType
    {
        CustomerInitiated = 3,
        CentreInitiated = 4
    }
}
