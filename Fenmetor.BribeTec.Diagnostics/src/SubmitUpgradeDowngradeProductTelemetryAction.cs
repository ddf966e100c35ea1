/*
 * Describes an upgrade or downgrade submission as a Submit action under the AmendMyProduct root,
 * with the UpgradeDowngradeProduct event and shouldUseParentEventId true. It records the booking
 * id, product name and product type.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitUpgradeDowngradeProductTelemetryAction : TelemetryAction
    {
        public SubmitUpgradeDowngradeProductTelemetryAction(string bookingId, string productName, string productType) 
            : base(TelemetryActionId.Submit, 
                   TelemetryRootEventId.AmendMyProduct, 
                   TelemetryEventId.UpgradeDowngradeProduct, 
                   TelemetryArea.Services, 
                   shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("bookingId", bookingId);
            this.CustomProperties.Add("product_name", productName);
            this.CustomProperties.Add("product_type", productType);
        }
    }
}
