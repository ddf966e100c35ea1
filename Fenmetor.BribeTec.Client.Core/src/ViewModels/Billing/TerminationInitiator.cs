namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Who asked for a booking termination, sent as BookingTerminationDto.TerminationInitiatorId.
    /// The values are the requester values of the early termination screen: 1 for the customer,
    /// 2 for the centre.
    /// </summary>
    public enum TerminationInitiator
    {
        Customer = 1,
        Centre = 2
    }
}
