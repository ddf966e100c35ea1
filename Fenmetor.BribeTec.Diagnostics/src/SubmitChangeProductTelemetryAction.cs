/*
 * Describes a product change submission as a Submit action under the AmendMyProduct root, with the
 * ChangeOfProduct event and shouldUseParentEventId true. The early termination and upgrade or
 * downgrade actions share this root. It records the booking id, title, product type id and product
 * name.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitChangeProductTelemetryAction : TelemetryAction
    {
        public SubmitChangeProductTelemetryAction(string bookingId, string title, string productTypeId, string productName) 
            : base(TelemetryActionId.Submit, 
                   TelemetryRootEventId.AmendMyProduct, 
                   TelemetryEventId.ChangeOfProduct, 
                   TelemetryArea.Services,
                   shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("bookingId", bookingId);
            this.CustomProperties.Add("title", title);
            this.CustomProperties.Add("product_type_id", productTypeId);
            this.CustomProperties.Add("product_name", productName);
        }
    }
}
