/*
 * Describes loading booking details. It uses the base constructor that takes only the Ui action id
 * and records the booking id and booking reference.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LoadCalendarBookingDetailsTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LoadCalendarBookingDetailsTelemetryAction(string bookingId, string bookingReference) :
            base(Common.TelemetryEvents.TelemetryActionId.Ui)
        {
            CustomProperties.Add("booking_id", bookingId);
            CustomProperties.Add("booking_reference", bookingReference);
        }
    }
}
