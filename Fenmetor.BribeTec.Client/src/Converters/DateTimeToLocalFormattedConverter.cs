/*
 * Converts a DateTime to local time and formats it with a pattern from the DateTime format source.
 * The pattern is chosen by the converter parameter, or the default when none is given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class DateTimeToLocalFormattedConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public DateTimeToLocalFormattedConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public DateTimeToLocalFormattedConverter(IFormatSource formatSource)
        {
            _dateTimeFormatSource = formatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only boxed DateTime values are handled; strings and null return null.
            if (!(value is DateTime))
            {
                return null;
            }
            var date = (DateTime) value;
            var format = parameter?.ToString();
            // ToLocalTime treats an Unspecified-kind value as UTC and leaves a Local-kind value
            // unchanged. Formatting uses the current thread culture, not the culture argument.
            return string.IsNullOrEmpty(format) ? date.ToLocalTime().ToString(_dateTimeFormatSource.GetFormat()) : date.ToLocalTime().ToString(_dateTimeFormatSource.GetFormat(format));       
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
