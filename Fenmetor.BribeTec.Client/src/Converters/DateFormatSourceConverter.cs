using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Shows a date in the app's date format (the format source's Date format, or the one named in
    /// the parameter). Dates with an offset are shown in local time; a value that is no date gives
    /// null.
    /// </summary>
    public class DateFormatSourceConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public DateFormatSourceConverter() : this((FormatSourceFactoryProvider.Factory ?? new FormatSourceFactory()).GetFormatSource<DateTime>())
        {
        }

        public DateFormatSourceConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            switch (value)
            {
                case DateTime dateTime:
                    date = dateTime;
                    break;
                case DateTimeOffset dateTimeOffset:
                    date = dateTimeOffset.LocalDateTime;
                    break;
                case null:
                    return null;
                default:
                    if (!StringExtensions.TryParse(value.ToString(), out date))
                    {
                        return null;
                    }

                    break;
            }

            var formatName = parameter?.ToString();
            return date.ToString(_dateTimeFormatSource.GetFormat(string.IsNullOrEmpty(formatName) ? DateTimeFormats.Date : formatName));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
