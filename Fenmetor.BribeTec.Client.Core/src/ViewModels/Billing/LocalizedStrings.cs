namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Resource keys of the texts the volume sales review shows; each is passed to the translator
    /// by its name (nameof), so the member names must match the resource keys.
    /// </summary>
    public enum LocalizedStrings
    {
        ReviewVolumeSales,
        PleaseConfirmTitle,
        Ok,
        Success,
        ErrorLabel,
        AddVolumeSalesSuccessMessage,
        AddVolumeSalesErrorMessage
    }
}
