/*
 * Describes a comment added to a meeting room booking. It is a Get action with no root event, the
 * MeetingRoom event id, the ClientPortal area and true as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddCommentMeetingRoomTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddCommentMeetingRoomTelemetryAction(string bookingId) :
            base(Common.TelemetryEvents.TelemetryActionId.Get,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.MeetingRoom,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // Uses the same booking_id key as the booking comment action.
            CustomProperties.Add("booking_id", bookingId);
        }
    }
}
