using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.Helpers
{
    /// <summary>
    /// Working-day calendar for one home centre; weekend days and holiday dates together decide
    /// which dates are non-working. Return and next work dates are computed from a reference date
    /// against these days and any absence requests.
    /// </summary>
    public interface ICalendar
    {
		/// <summary>
		/// The Holiday Schedule Code for the Primary centre.
		/// e.g. "S1234"
		/// </summary>
        string HolidayScheduleCode { get; set; }
		/// <summary>
		/// The Primary Centre Code.
		/// e.g. 1234
		/// </summary>
        string HomeCentreId { get; set; }
        IEnumerable<DateTime> HolidayDates { get; set; }
        IEnumerable<DayOfWeek> WeekendDays { get; set; }
        bool IsNonWorkingDate(DateTime date);
        DateTime CalculateReturnDate(DateTime referenceDay, IEnumerable<AbsenceRequest> absenceRequests);
        DateTime GetNextWorkDate(DateTime referenceDate);
        bool IsOnLeaveAtCertainDate(DateTime date, IEnumerable<AbsenceRequest> absenceRequests);
    }
}
