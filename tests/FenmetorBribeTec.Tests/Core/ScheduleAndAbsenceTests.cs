/*
 * Checks AbsenceRequestHelper.SplitPerDay, which breaks an absence request into one entry per
 * working day, each tagged with the request's id. A request with no days is passed through as
 * itself, and null gives an empty sequence.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Common.Data;
using Xunit;

namespace FenmetorBribeTec.Tests.Core
{
    public class ScheduleAndAbsenceTests
    {
        [Fact]
        public void SplitPerDayKeepsWorkingDaysOnlyAndCountsHalfDays()
        {
            var request = new AbsenceRequest
            {
                Id = "R1",
                EmployeeNumber = "E7",
                TotalDays = 2.5f,
                Days = new ObservableCollection<AbsenceRequestDay>
                {
                    new AbsenceRequestDay { Date = new DateTime(2026, 3, 6), IsWorkingDay = true, AM = true, PM = true },
                    new AbsenceRequestDay { Date = new DateTime(2026, 3, 7), IsWorkingDay = false, AM = true, PM = true },
                    new AbsenceRequestDay { Date = new DateTime(2026, 3, 9), IsWorkingDay = true, AM = true, PM = false }
                }
            };
            // This request has no days, only hours, so the helper is expected to return this same
            // object rather than build new ones.
            var hoursOnly = new AbsenceRequest { Id = "R2", TotalDays = 0, TotalHours = 3, Days = new ObservableCollection<AbsenceRequestDay>() };

            var days = AbsenceRequestHelper.SplitPerDay(request).ToList();
            var unchanged = AbsenceRequestHelper.SplitPerDay(hoursOnly).Single();

            // The 7 March day is marked as not working and is dropped. The full day with AM and PM
            // counts as 1.0 day and 8 hours, and the AM-only day counts as 0.5 and 4 hours.
            Assert.Equal(new[] { 1.0f, 0.5f }, days.Select(day => day.TotalDays));
            Assert.Equal(new[] { 8.0f, 4.0f }, days.Select(day => day.TotalHours));
            Assert.All(days, day => Assert.Equal("R1", day.ReferenceId));
            // The second entry starts on the half day's own date, so each split entry carries the
            // date of its day.
            Assert.Equal(new DateTime(2026, 3, 9), days[1].StartDate.Value.Date);
            Assert.Same(hoursOnly, unchanged);
            Assert.Equal("R2", unchanged.ReferenceId);
            Assert.Empty(AbsenceRequestHelper.SplitPerDay(null));
        }
    }
}
