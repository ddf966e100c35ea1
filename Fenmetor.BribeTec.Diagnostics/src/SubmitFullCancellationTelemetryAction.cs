/*
 * Describes a full cancellation as a Submit action with the FullCancellation event and
 * shouldUseParentEventId true. Unlike the change, early termination and upgrade or downgrade
 * actions, its root is Unknown rather than AmendMyProduct.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitFullCancellationTelemetryAction : TelemetryAction
    {
        public SubmitFullCancellationTelemetryAction(string bookingId, string terminationReasonId) 
            : base(TelemetryActionId.Submit, 
                   TelemetryRootEventId.Unknown, 
                   TelemetryEventId.FullCancellation, 
                   TelemetryArea.Services, 
                   shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("bookingId", bookingId);
            this.CustomProperties.Add("termination_reason_id", terminationReasonId);
        }
    }
}
