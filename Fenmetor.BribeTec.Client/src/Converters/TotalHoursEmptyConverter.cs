/*
 * Caps an hours value at 24 in both directions and shows zero as blank.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class TotalHoursEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing goes through the value's string form in the current culture. For example, 0
            // shows as blank, 30 shows as 24, and 8.5 or a negative value passes through
            // unchanged.
            if (float.Parse(value.ToString()) == 0)
            {
                return string.Empty;
            }
            else if (float.Parse(value.ToString()) > 24)
            {
                return 24;
            }
            else
                return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            float number;
            // Blank or unparsable input returns 0, and values above 24 return 24. Otherwise the
            // original value is returned, not the parsed float.
            if (value.ToString() == string.Empty || !float.TryParse(value.ToString(),out number))
            {
                return 0;
            }
            else if (number > 24)
            {
                return 24;
            }
            else return value;
        }

    }
}
