/*
 * Describes adding a file. Unlike the plain add file action, the caller supplies the event id. The
 * action is still AddFile with no root event, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LogTaskAddFileTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LogTaskAddFileTelemetryAction(string description, TelemetryEventId telemetryEventId) :
            base(Common.TelemetryEvents.TelemetryActionId.AddFile,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                telemetryEventId, TelemetryArea.ClientPortal, true)
        {
            // The description text is the only custom property.
            CustomProperties.Add("description", description);
        }
    }
}
