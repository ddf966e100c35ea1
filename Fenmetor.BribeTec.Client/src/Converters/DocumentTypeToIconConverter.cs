/*
 * Chooses an icon name for a document type code. MasterLetOfAgreement shows the handshake icon,
 * and every other type shows the envelope.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Service;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class DocumentTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // The value is read through its text, so both an int and a numeric string work.
           // Anything unparseable, including null, returns null.
           if(!int.TryParse(value?.ToString(),out int documentType))
           {
                return null;
           }

            // The cast accepts any integer, even one with no DocumentTypeEnum member, and such a
            // value falls to the default envelope case.
            var currentDocumentType = (DocumentTypeEnum)documentType;
            switch (currentDocumentType)
            {
                case DocumentTypeEnum.AgreementAmendment:
                case DocumentTypeEnum.MoveOutNotification:
                case DocumentTypeEnum.AgreementFollowOn:
                case DocumentTypeEnum.AgreementTermination:
                    return "thl-envelope";
                case DocumentTypeEnum.MasterLetOfAgreement:
                    return "thl-handshake";
                default:
                    return "thl-envelope";
            }
        }

        /// <summary>
        /// ConvertBack returns an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
