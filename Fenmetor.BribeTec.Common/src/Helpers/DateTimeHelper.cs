using System;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Return date set as UTC, 
        /// The date will be set to represent UTC timezone, 
        /// this won't result in timezone conversion (date time will be moved/changing hours), 
        /// but will result change for typeof(DateTime).Kind == DateTimeKind.Utc
        /// </summary>
        /// <returns>The UTC.</returns>        
        public static DateTime AsUtc(this DateTime date)
        {
            // The ticks are kept unchanged: 14:00 Local becomes 14:00 Utc, not a converted time.
            var utcDate = new DateTime(date.Ticks, DateTimeKind.Utc);
            return utcDate;
        }

        /// <summary>
        /// Return a time representation with the largest time ago unit (second, minute, hour, day, month, year) compare date to UTC now.
        /// </summary>
        /// <returns>The ago parsed as time representation part e.g. 45s, 5min, 20h, 8d, 9m, 3y</returns>
        public static string TimeAgo(this DateTime date)
        {
            var timeAgo = String.Empty;
            // The date is compared with UTC now whatever its Kind, so a local date that is not
            // converted shifts the result by the UTC offset. A future date gives a negative
            // difference, which falls into the first branch.
            var timeDifference = DateTime.UtcNow.Subtract(date);

            if (timeDifference <= TimeSpan.FromSeconds(60))
            {
                // Under 20 seconds reads "just now". Exactly 60 seconds gives Seconds = 0, which
                // also shows "just now".
                timeAgo = timeDifference.Seconds < 20 ? "just now" : $"{timeDifference.Seconds}s";
            }          
            else if (timeDifference <= TimeSpan.FromMinutes(60))
            {
                // Minutes is a component of the span, not a total, so exactly 60 minutes shows
                // "0min".
                timeAgo = $"{timeDifference.Minutes}min";
            }
            else if (timeDifference <= TimeSpan.FromHours(24))
            {
                timeAgo = $"{timeDifference.Hours}h";
            }
            else if (timeDifference <= TimeSpan.FromDays(30))
            {
                timeAgo = $"{timeDifference.Days}d";
            }
            else if (timeDifference <= TimeSpan.FromDays(365))
            {
                // Months are approximated as 30 days, so 45 days gives "1m". Years use 365 days,
                // so 800 days gives "2y".
                timeAgo = $"{timeDifference.Days / 30}m";
            }
            else
            {
                timeAgo = $"{timeDifference.Days / 365}y";
            }

            return timeAgo;
        }
    }
}
