namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Sale type sent as OrderDto.SaleTypeId for an edit of a recent renewal. It follows the
    /// thousands of Common.Data.AmendAgreement.Enum.SaleType (Move is the 3000 a move sends).
    /// </summary>
    public enum SalesTypeId
    {
        Recent_Renewal_Edit = 9000
    }
}
