/*
 * Decides whether a date is a working day from a set of weekend days and holiday dates, and steps
 * forward to the next working day. Return-date and on-leave checks move a non-working date forward
 * first and then compare it with absence requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Helpers.Core
{
		public class Calendar : ICalendar
		{
			private IEnumerable<DayOfWeek> _weekendDays;

			public string HolidayScheduleCode { get; set; }

			public string HomeCentreId { get; set; }

			public IEnumerable<DateTime> HolidayDates { get; set; }

			public IEnumerable<DayOfWeek> WeekendDays
			{
				get => _weekendDays;
				// Duplicates are removed so that a count of seven in GetNextWorkDate means every
				// day of the week is a weekend day, a calendar in which its forward search would
				// never end.
				set => _weekendDays = value.Distinct();
			}

			/// <summary>
			/// Holidays match only by exact DateTime equality, so the time of day must match as
			/// well.
			/// </summary>
			public bool IsNonWorkingDate(DateTime date) => WeekendDays.Any(w => w.Equals(date.DayOfWeek)) ||
							HolidayDates.Any(h => h.Equals(date));

			public DateTime CalculateReturnDate(DateTime referenceDay, IEnumerable<AbsenceRequest> absenceRequests)
			{
				var returnDate = IsNonWorkingDate(referenceDay) ? GetNextWorkDate(referenceDay) : referenceDay;

				// Example with a Saturday and Sunday weekend and no holidays: from Saturday the
				// start is Monday, and an absence covering Monday and Tuesday moves it to
				// Wednesday.
				while (absenceRequests.Any(request => request.ContainsDate(returnDate)))
					returnDate = GetNextWorkDate(returnDate);

				return returnDate;
			}

			public DateTime GetNextWorkDate(DateTime referenceDate)
			{
				if (WeekendDays.Count() >= 7)
				{
					var exception = new InvalidCalendarWeekdaysException($"Has no working days created for the home centre: {HomeCentreId}");
					Telemetry.TrackError(exception);
					throw exception;
				}

				var expectedDate = referenceDate.AddDays(1);
				while (IsNonWorkingDate(expectedDate))
					expectedDate = expectedDate.AddDays(1);

				return expectedDate;
			}

			public bool IsOnLeaveAtCertainDate(DateTime date, IEnumerable<AbsenceRequest> absenceRequests)
			{
				var dateToCheck = IsNonWorkingDate(date) ? GetNextWorkDate(date) : date;
				return absenceRequests != null && absenceRequests.Any(request => request.ContainsDate(dateToCheck));
			}
		}
}
