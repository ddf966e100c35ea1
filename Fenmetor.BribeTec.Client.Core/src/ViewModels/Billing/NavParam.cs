namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Navigation parameter keys of the billing screens. Each key is sent as its name
    /// (NavParam.saleItem.ToString() == "saleItem"), which is the string the receiving view
    /// models read, so the member names must stay exactly as they are.
    /// </summary>
    public enum NavParam
    {
        Category,
        saleItem,
        selectedEditParking,
        businessLoungeVisit,
        shortStayBooking,
        terminationContext
    }
}
