/*
 * Formats a TimeSpan using the binding parameter as its format string, or hh\:mm when there is no
 * parameter, and returns null for any value that is not a TimeSpan.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class TimeSpanFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan))
            {
                return null;
            }

            var timeSpan = (TimeSpan) value;
            var format = parameter?.ToString();

            return timeSpan.ToString(format ?? "hh\\:mm", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Converting back always yields an empty string rather than a TimeSpan.
            return string.Empty;
        }
    }
}
