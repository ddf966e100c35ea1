/*
 * Formats a DateTime, or text that StringExtensions.TryParse can read as one, using patterns from
 * the DateTime format source. The converter parameter selects a named format; without it the
 * default format is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class DateTimeFormatConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public DateTimeFormatConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public DateTimeFormatConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var date = value is DateTime ? (DateTime) value : default(DateTime);
            // Unparseable text yields null, the same as a null value.
            if (value is DateTime == false && StringExtensions.TryParse(value.ToString(), out date) == false)
            {
                return null;
            }

            var format = parameter?.ToString();
            // A missing or empty parameter uses GetFormat(); otherwise the parameter text goes to
            // GetFormat(format). No culture is passed, so the current thread culture applies.
            return string.IsNullOrEmpty(format) ? date.ToString(_dateTimeFormatSource.GetFormat()) : date.ToString(_dateTimeFormatSource.GetFormat(format));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns an empty string rather than a date.
            return string.Empty;
        }
    }
}
