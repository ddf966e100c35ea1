using System;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// One booking drawn as a cell of the inventory and parking calendars, built from a BookingDto.
    /// Only IsSelected notifies the view; the dates are plain properties that callers may clamp.
    /// </summary>
    public class BookingDetails : ObservableObject
    {
        private bool _isSelected;

        /// <summary>
        /// The booking's Titan sale id (BookingDto.SaleId), which the calendar matches against the
        /// loaded bookings to open the details page.
        /// </summary>
        public string BookingId { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// Settable so that a renewal cell can be marked as such after FromDto.
        /// </summary>
        public BookingStatus BookingStatus { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// DateTime.MinValue when the service has no actual time for the booking.
        /// </summary>
        public DateTime ActualStartDate { get; set; }

        public DateTime ActualEndDate { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Returns null for a null dto. A missing or non-numeric sale status gives Unknown. The
        /// times keep hours and minutes only, read through the Time format of the format source.
        /// </summary>
        public static BookingDetails FromDto(BookingDto source, IFormatSource dateTimeFormatSource)
        {
            if (source == null)
            {
                return null;
            }

            var details = new BookingDetails
            {
                BookingId = source.SaleId,
                CompanyName = source.CompanyName,
                BookingStatus = int.TryParse(source.SaleStatus, out var status) ? (BookingStatus)status : BookingStatus.Unknown,
                StartDate = source.StartDate,
                EndDate = source.EndDate,
                ActualStartDate = source.StartDateActual,
                ActualEndDate = source.EndDateActual
            };

            var timeFormat = dateTimeFormatSource.GetFormat(DateTimeFormats.Time);
            TimeSpan.TryParse(source.StartDate.ToString(timeFormat, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, out var startTime);
            TimeSpan.TryParse(source.EndDate.ToString(timeFormat, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, out var endTime);
            details.StartTime = startTime;
            details.EndTime = endTime;

            return details;
        }
    }
}
