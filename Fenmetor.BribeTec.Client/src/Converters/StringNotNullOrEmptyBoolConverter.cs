using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// True when the text has something in it, for showing a label only when it has text.
    /// </summary>
    public class StringNotNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
