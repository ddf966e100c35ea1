/*
 * Turns the format keys of DateTimeFormats into .NET custom date and time format strings. The
 * parameterless GetFormat returns the Date format.
 */
using System;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public class DateTimeFormatSource : IFormatSource
    {
        public string GetFormat()
        {
            return GetFormat(DateTimeFormats.Date);
        }

        public string GetFormat(string formatName)
        {
            // Keys are compared as ordinal, case-sensitive strings, so callers should pass the
            // DateTimeFormats properties rather than their own literals. A key not listed here, or
            // null, ends in ArgumentException.
            if (formatName == DateTimeFormats.Date)
                return "dd-MMM-yyyy";
            if (formatName == DateTimeFormats.Time)
                return "HH:mm";
            if (formatName == DateTimeFormats.TimeSpan)
                return "hh\\:mm";
            if (formatName == DateTimeFormats.DateAndTime)
                return "dd-MMM-yyyy HH:mm";
            if (formatName == DateTimeFormats.DateAndTimeAmPm)
                return "dd-MMM-yyyy HH:mm tt";
            if (formatName == DateTimeFormats.MonthAndYear)
                return "MMM-yyyy";
            if (formatName == DateTimeFormats.DateWithDayName)
                return "dddd, dd-MMM-yyyy";
            if (formatName == DateTimeFormats.DateWithDayNameVisits)
                return "ddd dd MMM yyyy";
            if (formatName == DateTimeFormats.YearMonthDate)
                return "yyyy-MM-dd";
            if (formatName == DateTimeFormats.SamanageDate)
                return "dd/MM/yyyy";
            if (formatName == DateTimeFormats.ServiceDateFormat)
                return "yyyy-MM-ddTHH:mm";
            throw new ArgumentException("Unknown parameter name");
        }
    }
}
