/*
 * Rounds and formats money values. A value is first rounded with midpoints away from zero, then
 * written with group separators in the invariant culture, and the currency symbol is placed before
 * or after it.
 */
using Fenmetor.BribeTec.Common.Data.Service;
using System;
using System.Globalization;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Extensions
{
    public static class CurrencyExtensions
    {
        public static string FormatValue(this Currency currency, decimal value, int decimals)
        {
            var formatedValue = FormatValue(value, decimals, CultureInfo.InvariantCulture);

            if (currency == null)
                return formatedValue;

            // The symbol is joined with no space. For example, 1234.5 with 2 decimals and "$"
            // first gives "$1,234.50", and "1,234.50$" when the symbol comes last; a null currency
            // gives just "1,234.50".
            return currency.IsCurrencySymbolFirst
                ? currency.Symbol + formatedValue
                : formatedValue + currency.Symbol;
        }

        public static string FormatValue(this decimal value, int decimals, CultureInfo cultureInfo)
        {
            // Rounding is clamped to 0 to 28 digits, but the format string still uses decimals as
            // passed.
            return RoundValue(value, decimals).ToString($"N{decimals}", cultureInfo);
        }

        public static decimal RoundValue(this decimal value, int decimals)
        {
            // Decimal rounding accepts 0 to 28 digits. A negative request becomes 0, so 2.5 rounds
            // to 3.
            var correctedDecimals = Math.Max(0, Math.Min(decimals, 28));
            return Math.Round(value, correctedDecimals, MidpointRounding.AwayFromZero);
        }

        public static double RoundValue(this double value, int decimals)
        {
            // Math.Round accepts 0 to 15 digits at most for double, so the value is clamped. A
            // request of 16 digits gives 15.
            var correctedDecimals = Math.Max(0, Math.Min(decimals, 15));
            return Math.Round(value, correctedDecimals, MidpointRounding.AwayFromZero);
        }
    }
}
