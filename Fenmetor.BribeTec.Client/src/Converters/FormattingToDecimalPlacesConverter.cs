/*
 * Counts the digits after the decimal point in a numeric string, so "12.345" gives 3. It falls
 * back to 2 when the value is not a string, is blank or has no point.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class FormattingToDecimalPlacesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var percentage = value as string;

            if (string.IsNullOrWhiteSpace(percentage) || !percentage.Contains("."))
            {
                // Two zeros has been set by default
                return 2;
            }

            // With several points only the second segment counts, so "1.2.34" gives 2, and "12."
            // gives 0.
            var decimalPlaces = percentage.Split('.')[1];

            return decimalPlaces.Length;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
