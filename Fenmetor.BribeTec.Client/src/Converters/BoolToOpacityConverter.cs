using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Opacity from a flag such as IsEnabled: fully opaque when true, faded to half when false.
    /// A number in the parameter sets the faded opacity instead.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        private const double FadedOpacity = 0.5;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var faded = parameter != null && double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : FadedOpacity;

            // Anything that is not true, null included, is shown faded.
            return value is bool flag && flag ? 1.0 : faded;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
