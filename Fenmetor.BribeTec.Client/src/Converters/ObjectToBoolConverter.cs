/*
 * Reports whether a value is non-null. A parameter string that parses as a bool sets the expected
 * outcome, so "False" makes a null value give true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class ObjectToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string parameterString && bool.TryParse(parameterString, out var condition))
            {
                // This evaluates as (value != null) == condition.
                return value != null == condition;
            }

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
