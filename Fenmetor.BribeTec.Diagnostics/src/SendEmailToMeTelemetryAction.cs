/*
 * Matches the customer email action in every base argument and custom property key except the
 * action id. Only SendEmailToMe tells the two events apart.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SendEmailToMeTelemetryAction : TelemetryAction
    {
        public SendEmailToMeTelemetryAction(string contactId, string orderId, string agreementStatus) 
            : base(TelemetryActionId.SendEmailToMe, 
                   TelemetryRootEventId.Unknown, 
                   TelemetryEventId.CollectPayments, 
                   TelemetryArea.Services, shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("contact_id", contactId);
            this.CustomProperties.Add("order_id", orderId);
            this.CustomProperties.Add("agreement_status", agreementStatus);
        }
    }
}
