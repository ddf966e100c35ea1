/*
 * Builds the date text for a sale item: the start date alone, or "From start to end" when the item
 * recurs. If the item has a booking, the booking's dates are formatted with the DateTime format
 * source and the binding culture. Otherwise the item's own start and end strings are used as they
 * stand.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class SaleItemFormatedDateDescriptionConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public SaleItemFormatedDateDescriptionConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public SaleItemFormatedDateDescriptionConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives null, while a non-null value of any type other than SaleItem throws
            // NotSupportedException.
            if (value == null)
            {
                return null;
            }

            if (value is SaleItem saleItem)
            {
                // Both ends are computed even for a non-recurring item, but only the start is
                // shown then.
                var startDate = saleItem.Booking == null ? saleItem.StartDate : saleItem.Booking.StartDate.ToString(_dateTimeFormatSource.GetFormat(), culture);
                var endDate = saleItem.Booking == null ? saleItem.EndDate : saleItem.Booking.EndDate.ToString(_dateTimeFormatSource.GetFormat(), culture);

                return saleItem.IsRecurring ?
                    $"From {startDate} to {endDate}"
                    : startDate;
            }

            throw new NotSupportedException("Only supported type is " + typeof(SaleItem).Name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
