/*
 * Converts a relationship booking into its description text. The wording comes from the
 * GetDescription extension, which is passed the DateTime format source for the dates. The
 * parameterless constructor obtains that source from FormatSourceFactoryProvider.Factory, and the
 * other accepts one directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class RelationshipBookingGetDescriptionConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        [ExcludeFromCodeCoverage]
        public RelationshipBookingGetDescriptionConverter(): this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public RelationshipBookingGetDescriptionConverter(IFormatSource dateTimeFormatSource)
        {
            _dateTimeFormatSource = dateTimeFormatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through as null, so an empty binding shows nothing instead of throwing.
            if (value == null)
            {
                return null;
            }

            if (value is RelationshipBooking relationshipBooking)
            {
                return relationshipBooking.GetDescription(_dateTimeFormatSource);
            }

            // Any other type is rejected with an ArgumentException that names both types.
            throw new ArgumentException($"{typeof(RelationshipBookingGetDescriptionConverter).Name} converts only {typeof(RelationshipBooking).Name}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
