using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// True when the value equals the parameter. Numbers are compared by value whatever their
    /// type, so a count of 0 equals an x:Int32 or a "0" parameter; other values are compared as
    /// text.
    /// </summary>
    public class EqualToParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return AreEqual(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool AreEqual(object value, object parameter)
        {
            if (value == null || parameter == null)
            {
                return value == null && parameter == null;
            }

            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                && double.TryParse(System.Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var parameterNumber))
            {
                return number.Equals(parameterNumber);
            }

            return Equals(value, parameter) || string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal);
        }
    }
}
