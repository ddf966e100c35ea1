/*
 * Shows the one-off billing item form and fills it from the shared business-rules metadata,
 * including the booking flagged as selected by CustomerBookingsViewModel. OnNavigatedToAsync takes
 * an optional sale item, goes back to CategoryViewModel when no account is selected, and hands off
 * to HandleLoadBusinessRules. LoadMetadataBusinessRules copies metadata values into the view model
 * and builds each field through BusinessRuleFieldFactory. Each field's ValueChanged handler
 * refreshes ContinueCommand; the date handler also rechecks discounts, and the quantity and unit
 * price handlers recompute totals. A second load for the same selected booking leaves the fields
 * untouched.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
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
    public class OneOffBillingViewModel : BaseBillingItemViewModel
    {
        public OneOffBillingViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            ITranslator translator,
            IApiService managerService,
            IBilingMetadataService bilingMetadataService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, translator, managerService, bilingMetadataService, dialogService, configuration, formatSourceFactory, telemetryService)
        {
            Category = CategoryType.NonRecurring;
        }

        protected override string EmailConfirmationMessage => Translator.Translate("EmailConfirmationMessageNonRecurring");

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewOneOffBilling;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AddPackage;

        public override TelemetryEventId AddEmailDialogTelemetryEventId => TelemetryEventId.ViewEmailsDialogOneOffBilling;

        public override async Task LoadMetadataBusinessRules()
        {
            // With no metadata, the fields keep whatever they held before.
            var metadata = BilingMetadataService?.BusinessRulesMetadata;
            if (metadata == null)
            {
                return;
            }

            // Finds the booking that CustomerBookingsViewModel flagged through IsSelected.
            var selectedBooking = metadata?.RelatedBookings?.FirstOrDefault(x => x.IsSelected);
            // Once initialized, the same InventorySaleId keeps the current fields and edits; a
            // different booking rebuilds every field. Two null ids also count as the same booking.
            if (IsInitialized && SelectedBooking?.InventorySaleId == selectedBooking?.InventorySaleId)
            {
                return;
            }

            // AddNewSaleFlag chooses between the add and the edit title.
            Title = metadata.AddNewSaleFlag ? Translator.Translate("AddSerivceOrProductTitle") : Translator.Translate("EditBillingItemTitle");
            SetAddSale(metadata.AddNewSaleFlag);
            Description = metadata.Description;
            CategoryId = metadata.CategoryId;
            ProductDescription = metadata.ProductDescription;
            ServiceId = metadata.ServiceId;
            IsDirectBooking = metadata.IsDirectSale;
            IsShortBooking = metadata.IsShortStay;
            IsReccuring = metadata.Recurring;
            PriceVersion = metadata.PriceVersion;
            PriceId = metadata.PriceId;
            ServiceVersion = metadata.ServiceVersion;
            SelectedBooking = selectedBooking;
            // Uses IsDirectBooking, IsShortBooking and SelectedBooking, so those must be assigned
            // above before the field is built.
            StartDate = BusinessRuleFieldFactory.CreateStartDateFieldOneOff(metadata.StartDate, IsDirectBooking, IsShortBooking, SelectedBooking, DateTimeFormatSource, false);
            StartDate.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                // The discount check passes the start date as both the start and the end of the
                // period.
                await CheckServiceDiscount(
                    Context?.LocationNumber,
                    Context?.SelectedAccount?.Id,
                    ServiceId.ToString(),
                    StartDate.Value,
                    StartDate.Value,
                    false).ConfigureAwait(false);
            };
            StartTime = BusinessRuleFieldFactory.CreateStartTimeField(metadata.DeliveryTime, IsDirectBooking, IsShortBooking, SelectedBooking);
            StartTime.ValueChanged += (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
            };
            Quantity = BusinessRuleFieldFactory.CreateQuantityField(metadata.Quantity);
            Quantity.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                // Quantity and unit price changes both recompute the total but pass the two flags
                // in opposite order.
                await DelayedTotalCalculation(false, true).ConfigureAwait(false);
            };
            UnitPrice = BusinessRuleFieldFactory.CreateUnitPriceField(metadata.UnitPrice, FormatPrice, false);
            UnitPrice.ValueChanged += async (sender, e) =>
            {
                ContinueCommand?.ChangeCanExecute();
                await DelayedTotalCalculation(true, false).ConfigureAwait(false);
            };
            TotalPrice = BusinessRuleFieldFactory.CreateTotalPriceField(metadata.TotalPrice, FormatPrice, false);
            Notes = BusinessRuleFieldFactory.CreateNotesField(metadata.Notes);
            // Set before the first calculations so that the guard above applies to later loads.
            IsInitialized = true;
            ContinueCommand?.ChangeCanExecute();
            // Starts the first total calculation and discount check for the loaded values without
            // waiting for them to finish.
            DelayedTotalCalculation(false, true);
            CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, StartDate.Value, false);
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The sale item is optional; when it is absent, SaleItem keeps its earlier value.
            if (navigationParameters.TryGetValue("saleItem", out SaleItem saleItem))
            {
                SaleItem = saleItem;
            }

            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }

            HandleLoadBusinessRules();
        }
    }
}
