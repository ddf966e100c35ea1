/*
 * Turns an Agreement into a one-way display string of the form "From <start> to <end>". Both dates
 * use the DateTime pattern from an injected format source and the binding's culture.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class AgreementFormatedDateDescriptionConverter : IValueConverter
    {
        private readonly IFormatSource _dateTimeFormatSource;

        /// <summary>
        /// When XAML creates the converter, this parameterless constructor asks the shared
        /// format-source factory for the DateTime source.
        /// </summary>
        public AgreementFormatedDateDescriptionConverter() : this(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>())
        {
        }

        public AgreementFormatedDateDescriptionConverter(IFormatSource formatSource)
        {
            _dateTimeFormatSource = formatSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A null value has already returned null above. Any other value that is not an
            // Agreement is rejected with an exception rather than shown.
            if (!(value is Agreement agreement))
            {
                throw new NotSupportedException("Only supported type is " + nameof(Agreement));
            }

            return $"From {agreement.StartDateTime.ToString(_dateTimeFormatSource.GetFormat(), culture)} to {agreement.EndDateTime.ToString(_dateTimeFormatSource.GetFormat(), culture)}" ;
        }

        /// <summary>
        /// Only one-way bindings are supported, and converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
