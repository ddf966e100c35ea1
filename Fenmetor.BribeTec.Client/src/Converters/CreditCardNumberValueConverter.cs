/*
 * Masks a card number for display. All but the last few characters become '*', and the result is
 * grouped in blocks of four. Converting back strips every non-digit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class CreditCardNumberValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The parameter sets how many trailing characters stay visible. A missing or
            // non-numeric parameter defaults to 4.
            if (!int.TryParse(parameter?.ToString(), out var unmaskedValue))
            {
                unmaskedValue = 4;
            }
            var sb = new StringBuilder();
            // Math.Max clamps the split point, so a value shorter than the visible count is shown
            // unmasked in full.
            var valueToMask = value.ToString().Substring(0, Math.Max(0, value.ToString().Length - unmaskedValue));
            var valueToUnmask = value.ToString().Substring(Math.Max(0, value.ToString().Length - unmaskedValue));

            for (var i = 0; i < valueToMask.Length; i ++)
            {
                sb.Insert(i, '*');
            }
            sb.Append(valueToUnmask);

            // Spaces are inserted from the end backwards so earlier indexes stay valid. For
            // example, "1234567812345678" becomes "************5678", and 16/4 = 4 passes insert
            // at 16, 12, 8 and 4. Trim then removes the trailing space, giving "**** **** ****
            // 5678".
            foreach (var i in Enumerable.Range(0, sb.Length/4).Reverse())
            {
                sb.Insert(4 * i + 4, " ");
            }
            return sb.ToString().Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Spaces and mask stars are both removed, so "**** 5678" converts back to "5678".
            return Regex.Replace(value.ToString(), @"\D", string.Empty);
        }
    }
}
