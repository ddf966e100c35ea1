/*
 * Caches holidays and weekend days per string key in two separate dictionaries. Put overwrites any
 * earlier value for the key, and Get throws KeyNotFoundException for a key never put, so callers
 * check the matching ContainsKey method first.
 */
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class DaysScheduleService : IDaysScheduleService
    {
        private readonly Dictionary<string, IEnumerable<DateTime>> _holidays;
        private readonly Dictionary<string, IEnumerable<DayOfWeek>> _weekendDays;

        public DaysScheduleService()
        {
            _holidays = new Dictionary<string, IEnumerable<DateTime>>();
            _weekendDays = new Dictionary<string, IEnumerable<DayOfWeek>>();
        }

        #region IDaysScheduleService Implementation

        public bool HolidaysContainsKey(string key)
        {
            return _holidays.ContainsKey(key);
        }

        public void PutHolidays(string key, IEnumerable<DateTime> holidays)
        {
            // The sequence itself is stored, not copied, so a lazily evaluated sequence is re-run
            // each time the result of GetHolidays is enumerated.
            _holidays[key] = holidays;
        }

        public IEnumerable<DateTime> GetHolidays(string key)
        {
            return _holidays[key];
        }

        public bool WeekendDaysContainsKey(string key)
        {
            return _weekendDays.ContainsKey(key);
        }

        public void PutWeekendDays(string key, IEnumerable<DayOfWeek> weekendDays)
        {
            _weekendDays[key] = weekendDays;
        }

        public IEnumerable<DayOfWeek> GetWeekendDays(string key)
        {
            return _weekendDays[key];
        }

        #endregion
    }
}
