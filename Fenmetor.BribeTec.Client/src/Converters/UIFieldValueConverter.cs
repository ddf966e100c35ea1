/*
 * Produces display text for a bound field. Strings pass through, a UiFieldMetadata yields its
 * description, and the binding parameter serves as the fallback text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class UIFieldValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            if (value == null)
            {
                // A null value shows the parameter, or null when the parameter is not a string.
                return parameter as string;
            }
            var strValue = value as string;
            if (strValue != null)
            {
                return strValue;
            }
            var ctorValues = value as UiFieldMetadata;
            if (ctorValues != null)
            {
                result = ctorValues.GetDescription();
            }

            // An empty description, or a value of any other type, also falls back to the
            // parameter.
            return string.IsNullOrEmpty(result) ? parameter as string : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo
                culture)
        {
            throw new NotSupportedException();
        }
    }
}
