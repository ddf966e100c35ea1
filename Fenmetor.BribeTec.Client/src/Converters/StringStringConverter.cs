using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// A colour written as a string ("#D0312D", "Red") to the brush a shape's Fill takes. Blank or
    /// unreadable text gives null, so nothing is filled.
    /// </summary>
    public class StringStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return new SolidColorBrush((Color)new ColorTypeConverter().ConvertFromInvariantString(text));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
