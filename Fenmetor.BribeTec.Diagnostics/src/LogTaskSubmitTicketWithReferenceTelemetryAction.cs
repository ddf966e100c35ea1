/*
 * Describes submitting a ticket that carries a booking reference. It is a Submit action with no
 * root event, an event id chosen by the caller, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LogTaskSubmitTicketWithReferenceTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LogTaskSubmitTicketWithReferenceTelemetryAction(string serviceRequestTypeName, string titanBookingReference, TelemetryEventId telemetryEventId) :
            base(Common.TelemetryEvents.TelemetryActionId.Submit,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                telemetryEventId,
                TelemetryArea.ClientPortal, true)
        {
            CustomProperties.Add("serviceRequestTypeName", serviceRequestTypeName);
            // The titanBookingReference key is the one property this action has beyond those of
            // the plain submit ticket action.
            CustomProperties.Add("titanBookingReference", titanBookingReference);
        }
    }
}
