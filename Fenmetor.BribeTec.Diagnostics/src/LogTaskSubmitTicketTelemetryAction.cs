/*
 * Describes submitting a ticket. It is a Submit action with no root event, an event id chosen by
 * the caller, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LogTaskSubmitTicketTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LogTaskSubmitTicketTelemetryAction(string serviceRequestTypeName, TelemetryEventId telemetryEventId) :
            base(Common.TelemetryEvents.TelemetryActionId.Submit,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                telemetryEventId, TelemetryArea.ClientPortal, true)
        {
            // The service request type name is the only custom property.
            CustomProperties.Add("serviceRequestTypeName", serviceRequestTypeName);
        }
    }
}
