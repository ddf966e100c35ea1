namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Order override sent by a recent-renewal edit. It continues the numbering of
    /// Common.Data.AmendAgreement.Enum.OrderOverrideType, which ends at INTERNAL_USER_OVERRIDE (5).
    /// </summary>
    public enum OrderOverrideTypeId
    {
        Others = 6
    }
}
