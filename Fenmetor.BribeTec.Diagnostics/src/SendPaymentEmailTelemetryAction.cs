/*
 * Describes sending a payment email as a telemetry action built from the action id alone. It
 * records the contact id and the payment method as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SendPaymentEmailTelemetryAction : TelemetryAction
    {
        public SendPaymentEmailTelemetryAction(string contactId, string paymentMethod) 
            : base(TelemetryActionId.SendPaymentEmail)
        {
            this.CustomProperties.Add("contact_id", contactId);
            this.CustomProperties.Add("payment_method", paymentMethod);
        }
    }
}
