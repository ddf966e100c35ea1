/*
 * Maps a BookingStatus to a Color resource, and the converter parameter picks a highlighted
 * variant when the item is selected. Each status selects a CheckInOutColorsEnum member, and that
 * member's name is the resource key looked up through IAppResourcesService. Values that are not a
 * BookingStatus get the white booking background.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class BookingStatusToColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        /// <summary>
        /// Resolves the service from the app-wide container, so the container must be built before
        /// XAML creates this converter.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BookingStatusToColorConverter()
        {
            _appResourcesService = AppContainer.Container.Resolve<IAppResourcesService>();
        }

        public BookingStatusToColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is read as text, so both the bool true and the string "True" mark the
            // item selected. A null parameter or unparseable text leaves isSelected false.
            bool.TryParse(parameter?.ToString(), out var isSelected);

            var bookingStatus = value is BookingStatus ? (BookingStatus) value : default(BookingStatus);

            // Anything that is not a BookingStatus, null included, returns the white background
            // here and never reaches the switch.
            if (value is BookingStatus == false)
            {
                return _appResourcesService.GetResource<Color>(CheckInOutColorsEnum.BookingBackgroundWhite.ToString());
            }

            string color;


            switch (bookingStatus)
            {
                case BookingStatus.Provisional:
                    color = isSelected
                        ? CheckInOutColorsEnum.ProvisionalBookingColorIsSelected.ToString()
                        : CheckInOutColorsEnum.ProvisionalBookingColor.ToString();
                    break;
                case BookingStatus.ProvisionalOnlineLock:
                    color = isSelected
                        ? CheckInOutColorsEnum.ProvisionalOnlineLockIsSelected.ToString()
                        : CheckInOutColorsEnum.ProvisionalOnlineLock.ToString();
                    break;
                case BookingStatus.CheckedIn:
                    color = isSelected
                        ? CheckInOutColorsEnum.CheckedInIsSelected.ToString()
                        : CheckInOutColorsEnum.CheckedIn.ToString();
                    break;
                case BookingStatus.CheckedOut:
                    color = isSelected
                        ? CheckInOutColorsEnum.CheckedOutIsSelected.ToString()
                        : CheckInOutColorsEnum.CheckedOut.ToString();
                    break;
                case BookingStatus.Confirmed:
                    color = isSelected
                        ? CheckInOutColorsEnum.ConfirmedIsSelected.ToString()
                        : CheckInOutColorsEnum.Confirmed.ToString();
                    break;
                // FutureRenewal has a single colour, whatever isSelected says.
                case BookingStatus.FutureRenewal:
                    color = CheckInOutColorsEnum.FutureRenewal.ToString();
                    break;
                // Any status not listed above falls back to the Unavailable colour, whether
                // selected or not.
                default:
                    color = CheckInOutColorsEnum.Unavailable.ToString();
                    break;
            }

            // The enum member name is used as the resource key. Renaming a CheckInOutColorsEnum
            // member therefore needs the matching app resource renamed too.
            return _appResourcesService.GetResource<Color>(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
