/*
 * Keeps holiday dates and weekend days of the week in two separate stores, each indexed by a
 * string key. Each store has its own ContainsKey check, Put and Get.
 */
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDaysScheduleService
    {
        bool HolidaysContainsKey(string key);        
        void PutHolidays(string key, IEnumerable<DateTime> holidays);
        IEnumerable<DateTime> GetHolidays(string key);
        bool WeekendDaysContainsKey(string key);        
        void PutWeekendDays(string key, IEnumerable<DayOfWeek> weekendDays);
        IEnumerable<DayOfWeek> GetWeekendDays(string key);        
    }
}
