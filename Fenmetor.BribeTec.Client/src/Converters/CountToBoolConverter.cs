using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// True when a count (a collection's Count) is above zero, for showing a section only when it
    /// has items. Null or anything that is not an int counts as none.
    /// </summary>
    public class CountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
