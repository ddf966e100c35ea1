using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Background of a menu row from its IsSelected flag: a light shade behind the selected row,
    /// nothing behind the others.
    /// </summary>
    public class BackgroundColorConverter : IValueConverter
    {
        private static readonly Color SelectedColor = Color.FromRgba(0, 0, 0, 0.08);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? SelectedColor : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
