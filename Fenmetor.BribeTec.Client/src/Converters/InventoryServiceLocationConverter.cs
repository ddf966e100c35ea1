/*
 * Turns a list of inventory service configurations into a translated abbreviation for where the
 * service runs, based only on the first entry's Location. The translator comes from the
 * constructor or, when none was given, from Translator.Instance on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class InventoryServiceLocationConverter : IValueConverter
    {
        private ITranslator _translator;

        public InventoryServiceLocationConverter()
        {
        }

        public InventoryServiceLocationConverter(ITranslator translator)
        {
            _translator = translator;
        }

        /// <summary>
        /// Fills the field lazily, so the parameterless constructor needs no translator until a
        /// known location is found; later calls reuse the cached one.
        /// </summary>
        private ITranslator TranslatorService => _translator ?? (_translator = Translator.Instance);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var services = value as List<InventoryConfiguration>;

            // A value that is not a List<InventoryConfiguration> yields null. An empty list does
            // too, because location then stays null.
            if (services == null) return null;

            var serviceConfiguration = services.FirstOrDefault();
            var location = serviceConfiguration?.Location;

            // Location comparisons are exact and case-sensitive.
            if (location == "Internal") return TranslatorService.Translate("InternalServiceAbreviation");
            if (location == "External") return TranslatorService.Translate("ExternalServiceAbreviation");

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
