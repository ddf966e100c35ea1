/*
 * Describes deleting an upcoming billing item. It is a Delete action with no root event in the
 * ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class DeleteUpcomingBillingTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public DeleteUpcomingBillingTelemetryAction(string serviceId, string serviceName) :
            base(Common.TelemetryEvents.TelemetryActionId.Delete,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The service id and service name identify the removed item.
            CustomProperties.Add("service_id", serviceId);
            CustomProperties.Add("service_name", serviceName);
        }
    }
}
