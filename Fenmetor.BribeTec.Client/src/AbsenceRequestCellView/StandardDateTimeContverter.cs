using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.AbsenceRequestCellView
{
    /// <summary>
    /// Shows a date in the .NET format given in Format (e.g. "ddd MMM dd, yyyy"), in the
    /// binding's culture. A value that is no date gives null.
    /// </summary>
    public class StandardDateTimeContverter : IValueConverter
    {
        public string Format { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString(Format, culture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
