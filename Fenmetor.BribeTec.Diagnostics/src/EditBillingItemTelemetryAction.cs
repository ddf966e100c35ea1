/*
 * Describes editing a billing item. It is an UpdateService action under the same AddService root
 * event that the add action uses, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class EditBillingItemTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public EditBillingItemTelemetryAction(string serviceId, string serviceName, string saleId) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateService,
                Common.TelemetryEvents.TelemetryRootEventId.AddService,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // A sale id is recorded here in place of the price that the add action keeps.
            CustomProperties.Add("service_id", serviceId);
            CustomProperties.Add("service_name", serviceName);
            CustomProperties.Add("sale_id", saleId);
        }
    }
}
