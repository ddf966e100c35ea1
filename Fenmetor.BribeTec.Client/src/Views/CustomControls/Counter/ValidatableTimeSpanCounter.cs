/*
 * Counter for TimeSpan values shown as hours and minutes, stepping by 15 minutes and using the
 * text keyboard. When TimeOfDay is set, AddValues and SubstractValues wrap their results into one
 * day, from 00:00 to just under 24:00. Typed text is checked against an hours-and-minutes pattern
 * and completed before parsing, and text that still fails to parse becomes zero.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    public class ValidatableTimeSpanCounter : ValidatableBaseCounter<TimeSpan>
    {
        public static readonly BindableProperty TimeOfDayProperty = BindableProperty.Create(nameof(TimeOfDay), typeof(bool), typeof(ValidatableBaseCounter<TimeSpan>), false);

        public ValidatableTimeSpanCounter()
        {
            Keyboard = Keyboard.Text;
        }

        public bool TimeOfDay
        {
            get => (bool)GetValue(TimeOfDayProperty);
            set => SetValue(TimeOfDayProperty, value);
        }

        protected override TimeSpan GetDefaultIncreaseValue() => TimeSpan.FromMinutes(15);

        protected override TimeSpan AddValues(TimeSpan value, TimeSpan increaseValue)
        {
            var result = value + increaseValue;

            // With TimeOfDay set, 23:50 plus 15 minutes gives 1.00:05, which wraps to 00:05.
            if (TimeOfDay && result >= TimeSpan.FromDays(1))
            {
                return result - TimeSpan.FromDays(1);
            }

            return result;
        }

        protected override string GetDefaultStringFormatValue() => @"hh\:mm";

        protected override TimeSpan SubstractValues(TimeSpan value, TimeSpan increaseValue)
        {
            var result = value - increaseValue;

            // With TimeOfDay set, 00:10 minus 15 minutes gives -00:05, which wraps to 23:55.
            if (TimeOfDay && result < TimeSpan.Zero)
            {
                return TimeSpan.FromDays(1) + result;
            }

            return result;
        }

        protected override TimeSpan ParseValue(string value)
        {
            // A bare number is given a minutes part, so "9" and "9:" both become "9:0" and parse
            // as nine hours instead of being read as nine days.
            if (value != null && value.Any())
            {
                if (!value.Any(x => x == ':'))
                {
                    value += ":0";
                }
                else if (value.Last() == ':')
                {
                    value += "0";
                }
            }

            return TimeSpan.TryParse(value, out var result) ? result : TimeSpan.Zero;
        }

        protected override bool CanParseValue(string value) => value == null || Regex.IsMatch(value, @"^((([0-1]?[0-9])|([2]?[0-3]))(:|(:([0-5]?[0-9])))?)?$");
    }
}
