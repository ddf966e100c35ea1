using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Visibility of the part of a screen that belongs to one segment: true when the selected
    /// segment index (the value) is the index in the parameter.
    /// </summary>
    public class SelectedSegmentVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null
                && int.TryParse(value.ToString(), out var selectedIndex)
                && int.TryParse(parameter.ToString(), out var segmentIndex)
                && selectedIndex == segmentIndex;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
