/*
 * Describes a comment added to a booking. It is a Get action with no root event, the
 * AddCommentBooking event id, the ClientPortal area and true as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddCommentBookingTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddCommentBookingTelemetryAction(string bookingId) :
            base(Common.TelemetryEvents.TelemetryActionId.Get,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.AddCommentBooking,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // The booking id is the only custom property recorded.
            CustomProperties.Add("booking_id", bookingId);
        }
    }
}
