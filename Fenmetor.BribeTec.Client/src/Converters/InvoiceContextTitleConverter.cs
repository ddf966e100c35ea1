/*
 * Builds an invoice heading by joining the title and number with " - ", for example "Rent - 1042".
 * Any value that is not an Invoice, null included, is returned as it came.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Billing;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class InvoiceContextTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Invoice invoice)
            {
                return invoice.Title + " - " + invoice.Number;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
