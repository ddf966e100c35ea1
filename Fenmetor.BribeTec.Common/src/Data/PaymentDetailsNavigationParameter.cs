/*
 * Carries a contact id, booking payment method id, telemetry root event and the context in which
 * payment details are opened, as one navigation parameter.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Common.Data
{
    public class PaymentDetailsNavigationParameter
    {
        public string ContactId { get; set; }

        public PaymentDetailsContext Context { get; set; }

        public int BookingPaymentMethodId { get; set; }

        public TelemetryRootEventId TelemetryRootEventId { get; set; }
    }

    /// <summary>
    /// Crm is 0 and Checkout is 1, so an unset Context reads as Crm.
    /// </summary>
    public enum PaymentDetailsContext
    {
        Crm,
        Checkout
    }
}
