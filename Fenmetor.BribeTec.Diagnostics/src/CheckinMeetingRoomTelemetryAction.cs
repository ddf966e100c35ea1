/*
 * Describes a meeting room check-in. It is a CheckIn action with no root event, the MeetingRoom
 * event id, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class CheckinMeetingRoomTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public CheckinMeetingRoomTelemetryAction(string bookingId, string inventoryId, string bookingReference) :
            base(Common.TelemetryEvents.TelemetryActionId.CheckIn,
                TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.MeetingRoom,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // The booking id, inventory id and booking reference use the same keys as the meeting
            // room checkout action, so the two events can be matched on them.
            CustomProperties.Add("booking_id", bookingId);
            CustomProperties.Add("inventory_id", inventoryId);
            CustomProperties.Add("booking_reference", bookingReference);
        }
    }
}
