/*
 * Shows the first message of a collection of validation errors. It returns null when the value is
 * not an ICollection<string> or has no entries, and converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class ValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = value as ICollection<string>;

            return list != null && list.Any() ? list.ElementAt(0) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo
                culture)
        {
            throw new NotSupportedException();
        }
    }
}
