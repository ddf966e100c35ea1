/*
 * Records adding a billing item in the client portal. It is a Post action under the AddService
 * root event, with false as the final flag, and it stores the service id, name and price.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddBillingItemTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddBillingItemTelemetryAction(string serviceId, string serviceName, string price) :
            base(Common.TelemetryEvents.TelemetryActionId.Post,
                Common.TelemetryEvents.TelemetryRootEventId.AddService,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            CustomProperties.Add("service_id", serviceId);
            CustomProperties.Add("service_name", serviceName);
            // The price arrives as text and is stored exactly as given, with no number formatting.
            CustomProperties.Add("price", price);
        }
    }
}
