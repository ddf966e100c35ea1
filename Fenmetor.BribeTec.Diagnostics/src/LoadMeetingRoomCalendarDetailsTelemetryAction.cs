/*
 * Describes loading meeting room details. It uses the UiMeetingRoom action id and records the same
 * booking_id and booking_reference keys as the calendar booking details action.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LoadMeetingRoomCalendarDetailsTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LoadMeetingRoomCalendarDetailsTelemetryAction(string bookingId, string bookingReference) :
            base(Common.TelemetryEvents.TelemetryActionId.UiMeetingRoom)
        {
            CustomProperties.Add("booking_id", bookingId);
            CustomProperties.Add("booking_reference", bookingReference);
        }
    }
}
