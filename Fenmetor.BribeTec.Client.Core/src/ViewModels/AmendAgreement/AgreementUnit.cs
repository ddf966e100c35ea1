namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Unit of a notice period or term sent on an order (NoticePeriodUnitId). The numbers follow
    /// Common.Data.AmendAgreement.Enum.NoticePeriodUnit, which reads them back.
    /// </summary>
    public enum AgreementUnit
    {
        Month = 3,
        Day = 4
    }
}
