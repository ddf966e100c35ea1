/*
 * Describes sending an email to a customer during payment collection as a telemetry action. It
 * uses the CollectPayments event with an Unknown root, the Services area and
 * shouldUseParentEventId true, and records the contact id, order id and agreement status.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SendEmailToCustomerTelemetryAction : TelemetryAction
    {
        public SendEmailToCustomerTelemetryAction(string contactId, string orderId, string agreementStatus) 
            : base(TelemetryActionId.SendEmailToCustomer, 
                   TelemetryRootEventId.Unknown, 
                   TelemetryEventId.CollectPayments, 
                   TelemetryArea.Services, 
                   shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("contact_id", contactId);
            this.CustomProperties.Add("order_id", orderId);
            this.CustomProperties.Add("agreement_status", agreementStatus);
        }
    }
}
