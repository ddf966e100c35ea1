/*
 * Describes a billing item selection as a telemetry action. It gives the base only an action id
 * and records the item's id, title and category as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SelectBillingItemTelemetryAction : TelemetryAction
    {
        public SelectBillingItemTelemetryAction(string itemId, string title, string category) : base(TelemetryActionId.SelectCenter)
        {
            this.CustomProperties.Add("item_id", itemId);
            this.CustomProperties.Add("title", title);
            this.CustomProperties.Add("category", category);
        }
    }
}
