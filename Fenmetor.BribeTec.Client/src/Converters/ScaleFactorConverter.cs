/*
 * Multiplies a numeric value by a factor from the parameter. Each is read either as a double or by
 * parsing its text with the invariant culture, so value "1.5" and parameter "2" give 3. An
 * unreadable value returns the integer 1, and an unreadable or missing parameter counts as 1.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class ScaleFactorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double scale))
            {
                if (!double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out scale))
                {
                    return 1;
                }
            }

            if (!(parameter is double parameterValue))
            {
                if (!double.TryParse(parameter?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parameterValue))
                {
                    parameterValue = 1;
                }
            }

            return scale * parameterValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
