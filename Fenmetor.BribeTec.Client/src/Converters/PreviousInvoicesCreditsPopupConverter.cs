/*
 * Formats a credit into two lines for a popup. The first line holds the amount, the creation date
 * and who issued the credit; the second holds the reason and the invoice or credit note number.
 * Dates use the pattern from the DateTime format source and the culture the binding passes in. The
 * parameterless constructor gets that source from FormatSourceFactoryProvider.Factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class PreviousInvoicesCreditsPopupConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public PreviousInvoicesCreditsPopupConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public PreviousInvoicesCreditsPopupConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Credit credit)
            {
                return $"{credit.FormattedAmount} on {credit.CreateDate.ToString(_dateTimeFormatSource.GetFormat(), culture)} by {credit.CreditedBy}{Environment.NewLine}{credit.CreditReason} - Invoice/Credit Note: {credit.CreditInvoiceNumber}";
            }

            // Values that are not a Credit, null included, are returned unchanged.
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
