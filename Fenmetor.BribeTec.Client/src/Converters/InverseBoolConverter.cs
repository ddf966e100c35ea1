/*
 * Negates a bool for bindings. A null value becomes false, and any other non-bool value is passed
 * back unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return !boolValue;
            }

            return value ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
