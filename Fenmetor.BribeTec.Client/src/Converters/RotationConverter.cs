/*
 * Returns the angle given in the parameter while the bound flag is true, such as 180 for "180". It
 * returns 0 when the flag is false or not a bool, or when the parameter is not an integer.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class RotationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A true flag needs a non-null parameter, because its ToString is called.
            if ((value is bool isRotating) && isRotating
                && int.TryParse(parameter.ToString(), out var rotationAngle))
            {
                return rotationAngle;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
