/*
 * Named keys for DateTimeFormatSource.GetFormat. Most equal their own property names through
 * nameof, but DateAndTime yields "DateTime" and MonthAndYear yields "MonthYear", so the key text
 * cannot be inferred from the property name.
 */
using System;

namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public static class DateTimeFormats
    {
        public static string Date => nameof(Date);
        public static string Time => nameof(Time);
        public static string TimeSpan => nameof(TimeSpan);
        public static string DateAndTime => "DateTime";
        public static string DateAndTimeAmPm => nameof(DateAndTimeAmPm);
        public static string MonthAndYear => "MonthYear";
        public static string DateWithDayName => nameof(DateWithDayName);
        public static string DateWithDayNameVisits => nameof(DateWithDayNameVisits);
        public static string  YearMonthDate => nameof(YearMonthDate);
        public static string  SamanageDate => nameof(SamanageDate);
        public static string ServiceDateFormat => nameof(ServiceDateFormat);
    }
}
