/*
 * Checks three display helpers: the card-number converter, which masks a number and strips typed
 * separators on the way back; the time and employee-status converters; and a behavior that keeps
 * non-digits out of an Entry. The status converter gets its colours from a small resource service
 * defined here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Fenmetor.BribeTec.Client.Behaviors;
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Common.Services;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Client
{
    /// <summary>
    /// xUnit runs the tests of classes in the same named collection one after another, not in
    /// parallel.
    /// </summary>
    [Collection("Forms")]
    public class ConvertersAndBehaviorTests
    {
        [Fact]
        public void CardNumberIsMaskedInGroupsOfFourAndTypedBackAsDigits()
        {
            var converter = new CreditCardNumberValueConverter();

            // With no parameter, only the last four digits of a 16-digit number show and the
            // masked digits form groups of four.
            Assert.Equal("**** **** **** 4242", converter.Convert("4000123412344242", typeof(string), null, CultureInfo.InvariantCulture));
            // The parameter "3" shows only the last three digits: 8 digits give 5 stars and 3
            // digits, still grouped in fours from the left.
            Assert.Equal("**** *789", converter.Convert("12345789", typeof(string), "3", CultureInfo.InvariantCulture));
            // Spaces and dashes are dropped on the way back, leaving only the digits.
            Assert.Equal("40001234", converter.ConvertBack("4000 1234-", typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void TimesAndStatusesConvertForDisplay()
        {
            var times = new TimeSpanFormatConverter();
            var statuses = new EmployeeStatusToColorConverter(new Colours());

            // With no format the span shows as hours and minutes with two digits each.
            Assert.Equal("09:05", times.Convert(new TimeSpan(9, 5, 0), typeof(string), null, CultureInfo.InvariantCulture));
            // "h\\h" is a custom TimeSpan format with an escaped literal h, so 9 hours 5 minutes
            // gives "9h".
            Assert.Equal("9h", times.Convert(new TimeSpan(9, 5, 0), typeof(string), "h\\h", CultureInfo.InvariantCulture));
            // A value that is not a TimeSpan, even a string that reads like one, gives null.
            Assert.Null(times.Convert("09:05", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(Color.Green, statuses.Convert("WORK", typeof(Color), null, CultureInfo.InvariantCulture));
            Assert.Equal(Color.Red, statuses.Convert("SICK", typeof(Color), null, CultureInfo.InvariantCulture));
            Assert.Equal(Color.Gray, statuses.Convert(null, typeof(Color), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void NumericEntryDropsATypedNonDigit()
        {
            FormsPlatform.Init();
            var entry = new Entry();
            entry.Behaviors.Add(new NumericValidationBehavior());

            entry.Text = "12";
            // A change that adds a non-digit is put back to the text before it.
            entry.Text = "12a";

            Assert.Equal("12", entry.Text);
        }

        private class Colours : IAppResourcesService
        {
            /// <summary>
            /// The keys the status converter asks for; any other key makes GetResource throw
            /// KeyNotFoundException.
            /// </summary>
            private readonly Dictionary<string, Color> _colours = new Dictionary<string, Color>
            {
                { "StatusGreen", Color.Green }, { "StatusRed", Color.Red }, { "StatusYellow", Color.Yellow }, { "StatusGray", Color.Gray }
            };

            /// <summary>
            /// The cast through object works only when T is Color.
            /// </summary>
            public T GetResource<T>(string key) where T : new() => (T)(object)_colours[key];
        }
    }
}
