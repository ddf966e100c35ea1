using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    public static class RelationshipBookingExtensions
    {
        /// <summary>
        /// When the booking runs, in the app's formats: the date with the start and end times for
        /// a booking within one day ("05-Mar-2024 09:00 - 11:00"), else the range of dates
        /// ("From 05-Mar-2024 to 04-Apr-2024").
        /// </summary>
        public static string GetDescription(this RelationshipBooking booking, IFormatSource dateTimeFormatSource)
        {
            var dateFormat = dateTimeFormatSource.GetFormat(DateTimeFormats.Date);
            if (booking.StartDate.Date == booking.EndDate.Date)
            {
                var timeFormat = dateTimeFormatSource.GetFormat(DateTimeFormats.Time);
                return $"{booking.StartDate.ToString(dateFormat)} {booking.StartDate.ToString(timeFormat)} - {booking.EndDate.ToString(timeFormat)}";
            }

            return $"From {booking.StartDate.ToString(dateFormat)} to {booking.EndDate.ToString(dateFormat)}";
        }
    }
}
