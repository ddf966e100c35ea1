/*
 * Counter for whole-number values that steps by 1 and opens the numeric keyboard.
 */
using System.Text.RegularExpressions;
using Fenmetor.BribeTec.Client.Core.Helpers;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    public class ValidatableIntCounter : ValidatableBaseCounter<int>
    {
        public ValidatableIntCounter()
        {
            ExtendedKeyboard = ExtendedKeyboard.Numeric;
        }

        protected override int GetDefaultIncreaseValue() => 1;

        protected override int AddValues(int value, int increaseValue) => value + increaseValue;

        protected override int SubstractValues(int value, int increaseValue) => value - increaseValue;

        /// <summary>
        /// Text that int.TryParse rejects becomes 0, such as "" or a lone "-" (both allowed by
        /// CanParseValue) or a number outside the int range.
        /// </summary>
        protected override int ParseValue(string value) => int.TryParse(value, out var result) ? result : 0;

        protected override bool CanParseValue(string value) => value == null || Regex.IsMatch(value, @"^[+-]?\d*$");
    }
}
