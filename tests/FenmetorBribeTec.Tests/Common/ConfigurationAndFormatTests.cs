/*
 * Checks the date-time format source: the default pattern, the service and time-span patterns by
 * name, refusal of an unknown name, and that the factory has no source for decimal.
 */
using System;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xunit;

namespace FenmetorBribeTec.Tests.Common
{
    public class ConfigurationAndFormatTests
    {
        [Fact]
        public void DateTimeFormatSourceNamesEachPatternAndRefusesUnknownNames()
        {
            var factory = new FormatSourceFactory();
            var source = factory.GetFormatSource<DateTime>();
            var date = new DateTime(2026, 3, 7, 14, 30, 0);

            Assert.Equal("07-Mar-2026", date.ToString(source.GetFormat(), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("2026-03-07T14:30", date.ToString(source.GetFormat(DateTimeFormats.ServiceDateFormat), System.Globalization.CultureInfo.InvariantCulture));
            // 65 minutes is 1 hour 5 minutes, shown as "01:05".
            Assert.Equal("01:05", TimeSpan.FromMinutes(65).ToString(source.GetFormat(DateTimeFormats.TimeSpan)));
            Assert.Throws<ArgumentException>(() => source.GetFormat("DateAndTime"));
            // Any exception type passes, as only the refusal is checked.
            Assert.ThrowsAny<Exception>(() => factory.GetFormatSource<decimal>());
        }
    }
}
