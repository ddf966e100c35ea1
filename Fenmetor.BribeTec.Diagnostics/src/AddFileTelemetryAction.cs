/*
 * Describes a file being added in the client portal. It is an AddFile action with no root event
 * and true as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddFileTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddFileTelemetryAction(string description) :
            base(Common.TelemetryEvents.TelemetryActionId.AddFile,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // The description text is the only custom property.
            CustomProperties.Add("description", description);
        }
    }
}
