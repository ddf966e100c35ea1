namespace Fenmetor.BribeTec.Client.ViewModels.Billing
{
    /// <summary>
    /// Resource keys of the texts upcoming billing shows; each is passed to the translator by
    /// its name (nameof), so the member names must match the resource keys.
    /// </summary>
    public enum TranslationConstants
    {
        UpcomingBilling,
        Ok,
        Success,
        ErrorLabel,
        Timeout,
        NoBusinessRulesMessage,
        DeleteBillingItemSuccessMessage,
        DeleteBillingItemErrorMessage,
        DeleteBillingItemTimeoutMessage,
        CancelAgreementErrorMessage,
        CancelAgreementTimeOutMessage
    }
}
