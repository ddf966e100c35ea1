/*
 * Counter for double values that steps by 1.0, opens the decimal keyboard, and accepts typed
 * numbers with either '.' or ',' as the decimal separator.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Fenmetor.BribeTec.Client.Core.Helpers;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    public class ValidatableDoubleCounter : ValidatableBaseCounter<double>
    {
        public ValidatableDoubleCounter()
        {
            ExtendedKeyboard = ExtendedKeyboard.Decimal;
        }

        protected override double GetDefaultIncreaseValue() => 1.0;

        protected override double AddValues(double value, double increaseValue) => value + increaseValue;

        protected override double SubstractValues(double value, double increaseValue) => value - increaseValue;

        /// <summary>
        /// Text that fails to parse becomes 0. Both '.' and ',' are read as the decimal separator,
        /// whatever the current culture.
        /// </summary>
        protected override double ParseValue(string value) => double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0;

        /// <summary>
        /// Empty text passes, as does a sign followed by at least one digit with an optional '.' or
        /// ',' and fraction digits; "12," matches and ParseValue reads it as 12, while "-" or ".5"
        /// on its own does not match.
        /// </summary>
        protected override bool CanParseValue(string value) => value == null || Regex.IsMatch(value, @"^([+-]?([0-9]+)((\.|\,)([0-9]*))?)?$");
    }
}
