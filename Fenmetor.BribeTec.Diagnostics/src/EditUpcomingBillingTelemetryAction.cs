/*
 * Describes editing an upcoming billing item. It is an UpdateService action with no root event in
 * the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class EditUpcomingBillingTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public EditUpcomingBillingTelemetryAction(string serviceId, string serviceName) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateService,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // Only the service id and name are recorded, the same as in the delete action.
            CustomProperties.Add("service_id", serviceId);
            CustomProperties.Add("service_name", serviceName);
        }
    }
}
