/*
 * Formats a quantity with an uppercase unit taken from a Label passed as the binding parameter:
 * "d" gives days and "h" gives hours. For example, 2 with "h" becomes "2 HOURS" and 1 with "d"
 * becomes "1 DAY". Any other parameter leaves only the number and a trailing space.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class NumberToUnitTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-float values are parsed from their text using the current culture, so the value
            // must be non-null and numeric.
            var parsedValue = (value is float)
                                  ? (float)value
                                  : float.Parse(value.ToString());

            var title = string.Empty;
            var plural = (parsedValue == 1f) ? string.Empty : "s";

            if (parameter is Label)
            {
                switch ((parameter as Label).Text?.ToLowerInvariant())
                {
                    case "d":
                        title = ("Day" + plural).ToUpperInvariant();
                        break;

                    case "h":
                        title = ("Hour" + plural).ToUpperInvariant();
                        break;
                }
            }

            return string.Format("{0} {1}", parsedValue, title);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
