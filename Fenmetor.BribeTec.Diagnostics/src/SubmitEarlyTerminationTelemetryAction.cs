/*
 * Describes an early termination submission as a Submit action under the AmendMyProduct root, with
 * the EarlyTermination event and shouldUseParentEventId true. It records the booking id together
 * with the termination type and reason ids.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitEarlyTerminationTelemetryAction : TelemetryAction
    {
        public SubmitEarlyTerminationTelemetryAction(string bookingId, string terminationTypeId, string terminationReasonId) 
            : base(TelemetryActionId.Submit, 
                   TelemetryRootEventId.AmendMyProduct, 
                   TelemetryEventId.EarlyTermination, 
                   TelemetryArea.Services,
                   shouldUseParentEventId: true)
        {
            this.CustomProperties.Add("bookingId", bookingId);
            this.CustomProperties.Add("termination_type_id", terminationTypeId);
            this.CustomProperties.Add("termination_reason_id", terminationReasonId);
        }
    }
}
