using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.AbsenceRequestCellView
{
    /// <summary>
    /// Puts the value into the composite format given in Format (e.g. "({0})"), in the binding's
    /// culture. Null gives null, so an empty value shows nothing rather than the bare format.
    /// </summary>
    public class StandardFormatConverter : IValueConverter
    {
        public string Format { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : string.Format(culture, Format ?? "{0}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
