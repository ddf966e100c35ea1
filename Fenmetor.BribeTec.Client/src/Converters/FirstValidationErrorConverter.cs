/*
 * Shows the first validation message for a field. Any ICollection<string> yields its first
 * element, or null when it is empty. Every other value, null included, yields null, so the bound
 * text shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class FirstValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ICollection<string> errors)
                return errors.FirstOrDefault();

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
