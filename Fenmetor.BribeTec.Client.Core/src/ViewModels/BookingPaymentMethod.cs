namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Booking payment methods, by the ids of the "BookingPaymentMethod" reference values that
    /// PaymentDetailsViewModel compares them with.
    /// </summary>
    public enum BookingPaymentMethod
    {
        CorporateCardOneTimePayment = 1,
        HotelRate = 2,
        VirtualCard = 3
    }
}
