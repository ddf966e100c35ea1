using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// True when the selected item (the value) is the item of a list row. The parameter is the
    /// row itself (an x:Reference to its cell), whose binding context is its item, or the item.
    /// </summary>
    public class SelectedItemComparisonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rowItem = parameter is BindableObject row ? row.BindingContext : parameter;
            return value != null && Equals(value, rowItem);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
