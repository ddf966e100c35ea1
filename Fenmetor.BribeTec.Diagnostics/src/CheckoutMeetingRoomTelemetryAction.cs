/*
 * Describes a meeting room checkout. It is a CheckOut action with no root event, the MeetingRoom
 * event id, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class CheckoutMeetingRoomTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public CheckoutMeetingRoomTelemetryAction(string bookingId, string inventoryId, string bookingReference) :
            base(Common.TelemetryEvents.TelemetryActionId.CheckOut,
                TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.MeetingRoom,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // These three properties mirror the check-in action key for key, so a checkout can be
            // paired with its check-in by booking id or booking reference.
            CustomProperties.Add("booking_id", bookingId);
            CustomProperties.Add("inventory_id", inventoryId);
            CustomProperties.Add("booking_reference", bookingReference);
        }
    }
}
