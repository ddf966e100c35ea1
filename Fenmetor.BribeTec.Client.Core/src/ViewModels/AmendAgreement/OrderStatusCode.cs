namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Status sent as OrderDto.OrderStatusId; Active is the 1 a new order is created with.
    /// </summary>
    public enum OrderStatusCode
    {
        Active = 1
    }
}
