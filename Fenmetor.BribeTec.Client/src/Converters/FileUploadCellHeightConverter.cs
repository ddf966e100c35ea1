using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Height of a list of uploaded files: one row per file (a collection's count, or a number),
    /// each row as high as the parameter says, 44 when it says nothing.
    /// </summary>
    public class FileUploadCellHeightConverter : IValueConverter
    {
        private const double DefaultRowHeight = 44;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rowHeight = parameter != null && double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : DefaultRowHeight;

            int rows;
            switch (value)
            {
                case ICollection collection:
                    rows = collection.Count;
                    break;
                case IEnumerable items when !(value is string):
                    rows = items.Cast<object>().Count();
                    break;
                case null:
                    rows = 0;
                    break;
                default:
                    rows = int.TryParse(value.ToString(), out var count) ? count : 0;
                    break;
            }

            return rows * rowHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
