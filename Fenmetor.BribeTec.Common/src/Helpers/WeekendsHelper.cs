/*
 * Works out which weekdays a location is closed, so callers can leave them out when counting
 * working days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public static class WeekendsHelper
    {
        /// <summary>
        /// Null opening hours fall back to Saturday and Sunday. Otherwise each weekday whose
        /// English enum name does not exactly match some entry's Name is closed, so an empty list
        /// closes all seven days and entries for Monday through Friday give Saturday and Sunday.
        /// </summary>
        public static IEnumerable<DayOfWeek> GetNonWorkingDaysOrDefault(IEnumerable<LocationOpeningHours> openingHours)
        {
            if (openingHours == null)
            {
                return new DayOfWeek[] { DayOfWeek.Saturday, DayOfWeek.Sunday };
            }

            var closedDays = new List<DayOfWeek>();
            foreach (var day in Enum.GetValues(typeof(DayOfWeek)))
            {
                if (!openingHours.Any(item => item.Name == day.ToString()))
                {
                    closedDays.Add((DayOfWeek)day);
                }
            }

            return closedDays;
        }
    }
}
