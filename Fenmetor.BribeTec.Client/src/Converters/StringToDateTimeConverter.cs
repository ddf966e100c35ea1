/*
 * Converts between date text and DateTime using patterns from the DateTime format source. Convert
 * parses a string exactly against either the default pattern or the pattern the format source
 * returns for the binding parameter. ConvertBack formats a DateTime, or text that parses as one,
 * with the same choice of pattern. Both directions use the culture the binding supplies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class StringToDateTimeConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public StringToDateTimeConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public StringToDateTimeConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-strings and empty strings give null, so nothing is parsed.
            if (!(value is string str))
            {
                return null;
            }

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            var format = parameter?.ToString();

            DateTime result;
            // When parsing fails, TryParseExact leaves result at DateTime.MinValue, and that value
            // is returned.
            DateTime.TryParseExact(
                str,
                string.IsNullOrEmpty(format)
                    ? _dateTimeFormatSource.GetFormat()
                    : _dateTimeFormatSource.GetFormat(format),
                culture,
                DateTimeStyles.None,
                out result
            );

            return result;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? date;
            if (value is DateTime)
            {
                date = (DateTime) value;
            }
            else if (value == null || !value.ToString().TryParse<DateTime>(out var parsedDate))
            {
                return null;
            }
            else
            {
                date = parsedDate;
            }

            // As in Convert, an empty parameter selects the default pattern; date always holds a
            // value at this point.
            var format = parameter?.ToString();
            return string.IsNullOrEmpty(format)
                ? date.Value.ToString(_dateTimeFormatSource.GetFormat(), culture)
                : date.Value.ToString(_dateTimeFormatSource.GetFormat(format), culture);
        }
    }
}
