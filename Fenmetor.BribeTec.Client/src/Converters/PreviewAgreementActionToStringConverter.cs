/*
 * Labels an agreement amendment action with a translated word. Extending, upgrading and renewing
 * all show the "Renewal" text, and both kinds of centre move show "Move". Any other action, or a
 * value that is not an action, shows an empty string. The translator is either injected or taken
 * from Translator.Instance the first time one is needed.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class PreviewAgreementActionToStringConverter : IValueConverter
    {
        private ITranslator _translator;

        public PreviewAgreementActionToStringConverter()
        {
                    }

        public PreviewAgreementActionToStringConverter(ITranslator translatpr)
        {
            _translator = translatpr;
        }

        /// <summary>
        /// Caches the fallback in the field, so the parameterless constructor works without a
        /// translator and later calls reuse it.
        /// </summary>
        private ITranslator TranslatorService => _translator ?? (_translator = Translator.Instance);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AmendAgreementAction action)
            {
                switch (action)
                {
                    case AmendAgreementAction.Extend:
                    case AmendAgreementAction.Upgrade:
                    case AmendAgreementAction.Renew:
                        return TranslatorService.Translate("Renewal");
                    case AmendAgreementAction.SameCentreChange:
                    case AmendAgreementAction.ToAnotherCentre:
                        return TranslatorService.Translate("Move");
                    // Enum members without a case of their own, and undefined numeric values, end
                    // up here.
                    default:
                        return string.Empty;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
