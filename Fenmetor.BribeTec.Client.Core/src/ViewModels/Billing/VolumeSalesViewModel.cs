/*
 * Enters one sale of a volume sales batch on the one-off billing form and either adds it to the
 * shared batch or replaces the sale being edited. An optional "volumeSale" parameter switches the
 * form into edit mode, which changes the title, the telemetry id and what Continue does. The
 * fields are built once from the billing business rules metadata and filled from the edited sale.
 * Only after that are their change handlers attached, so changes made afterwards re-run the
 * discount check or the total calculation. Continue turns the fields into a SaleItem, stores it in
 * IVolumeSalesService.VolumeSales and opens the review page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// One sale of a volume sales batch, entered on the one-off billing form: start date and time,
    /// quantity and price of the chosen service for the chosen company and booking. Continue puts
    /// the sale in the batch (or replaces the one being edited) and shows the batch for review;
    /// nothing is sent until the review is confirmed.
    /// </summary>
    public class VolumeSalesViewModel : BaseBillingItemViewModel
    {
        private readonly IVolumeSalesService _volumeSalesService;
        /// <summary>
        /// The sale being edited. It stays null when no "volumeSale" parameter arrives, and null
        /// means Continue appends a new sale.
        /// </summary>
        private VolumeSale _editedVolumeSale;

        public VolumeSalesViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            ITranslator translator,
            IApiService managerService,
            IBilingMetadataService bilingMetadataService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IVolumeSalesService volumeSalesService)
            : base(navigationService, navigationStore, translator, managerService, bilingMetadataService, dialogService, configuration, formatSourceFactory, telemetryService)
        {
            _volumeSalesService = volumeSalesService;
            Category = CategoryType.Billing;
        }

        /// <summary>
        /// Add and edit are reported under different telemetry ids.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => _editedVolumeSale == null ? TelemetryEventId.AddVolumeSale : TelemetryEventId.EditVolumeSale;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.VolumeSales;

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("volumeSale", out VolumeSale volumeSale))
            {
                _editedVolumeSale = volumeSale;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
            // LoadMetadataBusinessRules below is this view model's override of the business rules
            // step.
            HandleLoadBusinessRules();
        }

        /// <summary>
        /// Builds the one-off fields from the volume sales rules. Volume sales may be dated within
        /// the rules' own bounds rather than only today or the booking's day.
        /// </summary>
        public override Task LoadMetadataBusinessRules()
        {
            var metadata = BilingMetadataService?.BusinessRulesMetadata;
            // With no metadata nothing is built. The IsInitialized check means the fields are
            // created and the handlers attached only once, even if the page is shown again.
            if (metadata == null || IsInitialized)
            {
                return Task.CompletedTask;
            }

            Title = Translator.Translate(_editedVolumeSale == null ? "AddVolumeSaleTitle" : "EditVolumeSaleTitle");
            SetAddSale(true);
            Description = metadata.Description;
            ProductDescription = metadata.ProductDescription;
            CategoryId = metadata.CategoryId;
            ServiceId = metadata.ServiceId;
            ServiceVersion = metadata.ServiceVersion;
            PriceVersion = metadata.PriceVersion;
            PriceId = metadata.PriceId;
            IsDirectBooking = metadata.IsDirectSale;
            IsShortBooking = metadata.IsShortStay;
            // A volume sale is always a one-off, never recurring.
            IsReccuring = false;
            // The booking marked selected in the metadata, or null when none is.
            SelectedBooking = metadata.RelatedBookings?.FirstOrDefault(x => x.IsSelected);

            StartDate = BusinessRuleFieldFactory.CreateStartDateFieldOneOff(metadata.StartDate, IsDirectBooking, IsShortBooking, SelectedBooking, DateTimeFormatSource, true);
            StartTime = BusinessRuleFieldFactory.CreateStartTimeField(metadata.DeliveryTime, IsDirectBooking, IsShortBooking, SelectedBooking);
            Quantity = BusinessRuleFieldFactory.CreateQuantityField(metadata.Quantity);
            UnitPrice = BusinessRuleFieldFactory.CreateUnitPriceField(metadata.UnitPrice, FormatPrice, true);
            TotalPrice = BusinessRuleFieldFactory.CreateTotalPriceField(metadata.TotalPrice, FormatPrice, true);
            Notes = BusinessRuleFieldFactory.CreateNotesField(metadata.Notes);

            // Edited values are filled in before any handler is attached. As a result this neither
            // triggers a discount check nor recalculates the total, and the saved total is shown
            // as it was stored.
            if (_editedVolumeSale?.SaleItem != null)
            {
                FillFrom(_editedVolumeSale.SaleItem);
            }

            StartDate.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                // The sale has a single date, which is passed as both start and end, just as
                // CreateSaleItem writes it to both.
                await CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, StartDate.Value, true).ConfigureAwait(false);
            };
            StartTime.ValueChanged += (sender, e) => ContinueCommand?.ChangeCanExecute();
            // Changing the quantity or the unit price recalculates the total through
            // DelayedTotalCalculation. The two handlers pass its two flags in opposite order.
            Quantity.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                await DelayedTotalCalculation(false, true).ConfigureAwait(false);
            };
            UnitPrice.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                await DelayedTotalCalculation(true, false).ConfigureAwait(false);
            };

            IsInitialized = true;
            // Continue is re-queried now that the fields exist and may hold edited values.
            ContinueCommand?.ChangeCanExecute();
            // The handler reacts only to later changes, so the discount check for the initial date
            // runs here once. The task is returned so that the caller can await it.
            return CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, StartDate.Value, true);
        }

        /// <summary>
        /// Puts the sale in the batch and shows the review.
        /// </summary>
        protected override async Task ExecuteContinueAsync()
        {
            var volumeSale = new VolumeSale
            {
                SaleItem = CreateSaleItem(),
                ContactFullName = Context?.AssociatedContact?.FullName
            };

            // The shared batch list is created on first use. The batch's location number is set to
            // the current centre on every Continue.
            _volumeSalesService.VolumeSales = _volumeSalesService.VolumeSales ?? new List<VolumeSale>();
            _volumeSalesService.LocationNumber = SelectedCentreLocation?.LocationNumber;

            // An edited sale found in the batch is replaced at its index, and navigation returns
            // to the review page already on the stack. If it is no longer in the batch, the new
            // sale is appended as for an add.
            if (_editedVolumeSale != null && _volumeSalesService.VolumeSales.Contains(_editedVolumeSale))
            {
                _volumeSalesService.VolumeSales[_volumeSalesService.VolumeSales.IndexOf(_editedVolumeSale)] = volumeSale;
                await NavigationService.NavigateBackToAsync<VolumeSalesReviewViewModel>().ConfigureAwait(false);
                return;
            }

            _volumeSalesService.VolumeSales.Add(volumeSale);
            // A new sale opens the review page going forward.
            await NavigationService.NavigateAsync<VolumeSalesReviewViewModel>().ConfigureAwait(false);
        }

        private SaleItem CreateSaleItem()
        {
            // Written in the same format FillFrom parses, so an edited sale keeps its date. A null
            // date leaves both StartDate and EndDate null.
            var serviceDate = StartDate.Value?.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture);
            // A location number or booking id that is not an integer leaves 0.
            int.TryParse(SelectedCentreLocation?.LocationNumber, out var locationNumber);
            int.TryParse(SelectedBooking?.InventorySaleId, out var bookingId);

            // Start and end date are the same value. The delivery time is written as hours and
            // minutes, so 9 h 5 min becomes "09:05". A direct booking sends booking id 0 whatever
            // booking is selected, and an empty quantity is sent as 0.
            return new SaleItem
            {
                ServiceId = ServiceId.ToString(CultureInfo.InvariantCulture),
                ServiceVersion = ServiceVersion,
                Title = Description,
                CategoryId = CategoryId,
                CategoryTitle = ProductDescription,
                Icon = "thl-billing",
                StartDate = serviceDate,
                EndDate = serviceDate,
                DeliveryTime = StartTime.Value?.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
                IsRecurring = false,
                BookingId = IsDirectBooking ? 0 : bookingId,
                BookingLocationNumber = locationNumber,
                AccountId = Context?.SelectedAccount?.Id,
                ContactId = ContactId,
                Email = ContactEmail,
                Quantity = Quantity.Value ?? default,
                UnitPriceExTax = UnitPrice.Value,
                TotalPriceExTax = TotalPrice.Value,
                Comments = Notes?.Value,
                PriceVersion = PriceVersion,
                Currency = Currency,
                NumberOfDigits = FormatPrice
            };
        }

        /// <summary>
        /// Shows the values of the sale being edited.
        /// </summary>
        private void FillFrom(SaleItem saleItem)
        {
            // A stored date or time that does not parse in the expected format leaves the field at
            // the value the metadata gave it.
            if (DateTime.TryParseExact(saleItem.StartDate, DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture, DateTimeStyles.None, out var startDate))
            {
                StartDate.Value = startDate;
            }

            if (TimeSpan.TryParseExact(saleItem.DeliveryTime, @"hh\:mm", CultureInfo.InvariantCulture, out var startTime))
            {
                StartTime.Value = startTime;
            }

            // Quantity and both prices are copied as stored, so the total is not recalculated when
            // an edit is opened.
            Quantity.Value = saleItem.Quantity;
            UnitPrice.Value = saleItem.UnitPriceExTax;
            TotalPrice.Value = saleItem.TotalPriceExTax;
            // Notes is null-checked here as in CreateSaleItem, unlike the other fields.
            if (Notes != null)
            {
                Notes.Value = saleItem.Comments;
            }
        }
    }
}
