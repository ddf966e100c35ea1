/*
 * Shows the payment details of a booking. On navigation it takes the booking context, a contact
 * id, a booking payment method id and a telemetry root id from the parameters. GetPaymentDetails
 * then loads the contact and the "BookingPaymentMethod" reference values. On the main thread it
 * fills PaymentData from the primary card and PaymentMethod from the matching reference value, and
 * IsPaymentCardVisible combines the two for the view.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Data;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using IToastMessageHelper = Fenmetor.BribeTec.Common.Helpers.IToastMessageHelper;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class PaymentDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty rather than null, so IsPaymentCardVisible is false until a method
        /// description is set.
        /// </summary>
        private string _paymentMethod = string.Empty;
        private string _contactId;
        private bool _twoColumnContextVisible;
        private bool _oneColumnContextVisible;
        private PaymentData _paymentData;
        private Context _bookingContext;
        /// <summary>
        /// Reported through TelemetryRootEventId; it keeps the enum's default until a
        /// "telemetryRootEventId" parameter arrives.
        /// </summary>
        private TelemetryRootEventId _telemetryRootEventId;

        public PaymentDetailsViewModel(INavigationService navigationService,
                                       INavigationStore navigationStore,
                                       IApiService managerService,
                                       IToastMessageHelper toastMessageHelper,
                                       ITranslator translatorService,
                                       IDialogService dialogService,
                                       ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService: telemetryService, dialogService: dialogService)
        {
            Title = Translator.Translate("PaymentDetails");
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.PaymentDetails;

        public override TelemetryRootEventId TelemetryRootEventId => _telemetryRootEventId;

        #region Properties

        public PaymentData PaymentData
        {
            get
            {
                return _paymentData;
            }
            set
            {
                SetProperty(ref _paymentData, value);
            }
        }

        /// <summary>
        /// True only when card data exists and the method description equals "payment card"
        /// ignoring case, using the current culture's ToLower.
        /// </summary>
        public bool IsPaymentCardVisible => (PaymentData != null && PaymentMethod?.ToLower() == "payment card");

        public Context BookingContext
        {
            get
            {
                return _bookingContext;
            }
            set
            {
                SetProperty(ref _bookingContext, value);
            }
        }

        public bool TwoColumnContextVisible
        {
            get
            {
                return _twoColumnContextVisible;
            }
            set
            {
                SetProperty(ref _twoColumnContextVisible, value);
            }
        }

        public bool OneColumnContextVisible
        {
            get
            {
                return _oneColumnContextVisible;
            }
            set
            {
                SetProperty(ref _oneColumnContextVisible, value);
            }
        }

        public string PaymentMethod
        {
            get
            {
                return _paymentMethod;
            }
            set
            {
                // IsPaymentCardVisible is re-announced only when the method actually changes.
                // GetPaymentDetails sets PaymentData before PaymentMethod so that this
                // recalculation sees the new card.
                if (SetProperty(ref _paymentMethod, value))
                {
                    OnPropertyChanged(nameof(IsPaymentCardVisible));
                }
            }
        }
        #endregion

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The cached context for this Category is loaded before any parameter is read.
            Context = await GetCachedContext(Category).ConfigureAwait(false);
            if (navigationParameters.TryGetValue("bookingContext", out Context context))
            {
                BookingContext = context;
                OneColumnContextVisible = BookingContext.IsOneColumnVisible;
                TwoColumnContextVisible = BookingContext.IsTwoColumnVisible;
            }

            if (navigationParameters.TryGetValue("contactId", out string contactId))
            {
                // Kept in a field, so a later navigation without "contactId" reloads details for
                // the previous contact.
                _contactId = contactId;
            }

            if (!string.IsNullOrEmpty(_contactId))
            {
                // A missing "bookingPaymentMethod" leaves the id null, which in GetPaymentDetails
                // matches only a reference value whose Id is null.
                navigationParameters.TryGetValue("bookingPaymentMethod", out string bookingPaymentMethodId);
                await GetPaymentDetails(_contactId, bookingPaymentMethodId).ConfigureAwait(false);
            }

            if (navigationParameters.TryGetValue("telemetryRootEventId", out TelemetryRootEventId telemetryRootEventId))
            {
                // Read after the details are loaded, so TelemetryRootEventId still returns the
                // earlier value while they load.
                _telemetryRootEventId = telemetryRootEventId;
            }
        }

        private async Task GetPaymentDetails(string contactId, string bookingPaymentMethodId)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The contact and the reference list are fetched one after the other, before
                // anything is shown.
                var contact = await ManagerService.GetContactExtended(contactId).ConfigureAwait(false);
                var paymentMethods = await ManagerService.GetReferenceValues("BookingPaymentMethod").ConfigureAwait(false);

                // This block is queued, so it may run after finally has cleared the busy flag, and
                // exceptions thrown inside it are not caught by this method.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only the card flagged IsPrimaryCard is used; a contact without cards passes
                    // null to PaymentData.FromDto.
                    PaymentData = PaymentData.FromDto(contact?.PaymentCards?.FirstOrDefault(x => x.IsPrimaryCard));
                    var paymentMethod = paymentMethods.FirstOrDefault(x => x.Id == bookingPaymentMethodId);
                    if (paymentMethod != null)
                    {
                        string bookingPaymentMethodName = paymentMethod.Id;

                        // Ids are compared with the enum values written as numbers, so the
                        // HotelRate id must equal
                        // ((int)BookingPaymentMethod.HotelRate).ToString(). A corporate one-time
                        // card only counts when primary card data exists, and any other method
                        // leaves PaymentMethod unchanged.
                        if ((bookingPaymentMethodName == ((int)BookingPaymentMethod.CorporateCardOneTimePayment).ToString() && PaymentData != null)
                        || bookingPaymentMethodName == ((int)BookingPaymentMethod.HotelRate).ToString()
                        || bookingPaymentMethodName == ((int)BookingPaymentMethod.VirtualCard).ToString())
                        {
                            PaymentMethod = paymentMethod.Description;
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
