/*
 * Sets up and submits a monthly parking charge for the selected account. When rules metadata is
 * present, LoadMetadataBusinessRules builds the date, price, quantity and notes fields once.
 * LoadPriceAsync then picks the current price-list entry for the bay, and
 * CalculateParkingPriceAsync asks the server for the period total. Later changes to the start
 * date, end date or unit price run that calculation again through OnPeriodOrPriceChangedAsync. The
 * bay id and name come from navigation parameters before the rules load. Confirming the add dialog
 * runs AddParkingCommandAsync, which sends a BookingDto built from those fields and returns to
 * upcoming billing, or to the category page if that navigation fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Monthly parking for the selected company: a new parking bay chosen on the parking
    /// selection page, or an existing parking sale from upcoming billing. The dates and price come
    /// from the parking business rules and the bay's price list; the total is the price breakdown
    /// of the period. A new parking is booked as a parking inventory booking, an existing one is
    /// updated as a sale.
    /// </summary>
    public class AddParkingBillingViewModel : BaseBillingItemViewModel
    {
        /// <summary>
        /// Product type sent both as the price list filter and on the booking, so the price found
        /// and the booking made use the same product type.
        /// </summary>
        private const int ParkingProductTypeId = 7000;

        /// <summary>
        /// Bay id kept as a string from navigation; it is passed unparsed to the price list and
        /// parsed to an int only when booking.
        /// </summary>
        private string _parkingInventoryId;
        private string _parkingInventoryName;
        /// <summary>
        /// Id of the price-list entry chosen in LoadPriceAsync; while it is null or empty no total
        /// is calculated.
        /// </summary>
        private string _priceId;
        /// <summary>
        /// Taken from the rules, or from the chosen price when the rules give 0.
        /// </summary>
        private int _productVariantId;
        /// <summary>
        /// Copied from the rules onto the booking unchanged.
        /// </summary>
        private int _retainerMultiplier;

        public AddParkingBillingViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            ITranslator translator,
            IBilingMetadataService bilingMetadataService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, translator, managerService, bilingMetadataService, dialogService, configuration, formatSourceFactory, telemetryService)
        {
            Category = CategoryType.Parking;
            // Parking is always treated as a recurring charge, which also selects the recurring
            // email confirmation text below.
            IsReccuring = true;
            // A new parking is booked on its bay rather than added as a service sale.
            _confirmationAddDialog.ConfirmCommand = new AsyncCommand(AddParkingCommandAsync, () => !IsBusy);
        }

        /// <summary>
        /// AddSale is set from the rules' AddNewSaleFlag in LoadMetadataBusinessRules, so adding
        /// and editing report different events.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => AddSale ? TelemetryEventId.AddParking : TelemetryEventId.ConfirmEditParking;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AddBillingItem;

        public override TelemetryEventId AddEmailDialogTelemetryEventId => TelemetryEventId.ConfirmAddParking;

        /// <summary>
        /// The bay being billed.
        /// </summary>
        public string ParkingInventoryName
        {
            get => _parkingInventoryName;
            set => SetProperty(ref _parkingInventoryName, value);
        }

        protected override string EmailConfirmationMessage => Translator.Translate("EmailConfirmationMessageRecurring");

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // Both bay keys are optional; a missing one leaves the earlier value in place.
            if (navigationParameters.TryGetValue("SelectedParkingInventoryId", out string inventoryId))
            {
                _parkingInventoryId = inventoryId;
            }

            if (navigationParameters.TryGetValue("SelectedParkingInventoryName", out string inventoryName))
            {
                ParkingInventoryName = inventoryName;
            }

            // An existing sale takes precedence: its booking overrides the bay id and name read
            // above, and a sale without a booking sets both to null.
            if (navigationParameters.TryGetValue(NavParam.selectedEditParking.ToString(), out SaleItem saleItem))
            {
                SaleItem = saleItem;
                _parkingInventoryId = saleItem.Booking?.InventoryId.ToString();
                ParkingInventoryName = saleItem.Booking?.InventoryDescription;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
            HandleLoadBusinessRules();
        }

        public override async Task LoadMetadataBusinessRules()
        {
            var metadata = BilingMetadataService?.BusinessRulesMetadata;
            // Runs only once: after IsInitialized is set, another navigation to the page neither
            // rebuilds the fields nor attaches the change handlers a second time, which would run
            // the total calculation twice per change.
            if (metadata == null || IsInitialized)
            {
                return;
            }

            Title = metadata.AddNewSaleFlag ? Translator.Translate("AddParkingTitle") : Translator.Translate("EditBillingItemTitle");
            SetAddSale(metadata.AddNewSaleFlag);
            Description = metadata.Description;
            ProductDescription = metadata.ProductDescription;
            CategoryId = metadata.CategoryId;
            ServiceId = metadata.ServiceId;
            ServiceVersion = metadata.ServiceVersion;
            PriceVersion = metadata.PriceVersion;
            PriceId = metadata.PriceId;
            IsDirectBooking = metadata.IsDirectSale;
            _productVariantId = metadata.ProductVariantId;
            _retainerMultiplier = metadata.RetainerMultiplier;
            SelectedBooking = metadata.RelatedBookings?.FirstOrDefault(x => x.IsSelected);

            StartDate = BusinessRuleFieldFactory.CreateStartDateFieldRecurrent(metadata.StartDate, IsDirectBooking, AddSale, metadata.EndDate, SelectedBooking, DateTimeFormatSource);
            // The end of a parking is the end of the booking it belongs to (its OnSelect rule);
            // without a booking the end date rules of the service apply.
            EndDate = BusinessRuleFieldFactory.CreateEndDateFieldParking(AddSale, SelectedBooking, StartDate, DateTimeFormatSource)
                      ?? BusinessRuleFieldFactory.CreateEndDateFieldRecurrent(metadata.EndDate, IsDirectBooking, AddSale, SelectedBooking, DateTimeFormatSource);
            // Rules without month-to-month or quantity still get hidden fields with the defaults
            // false and 1, so later code can read their values and attach handlers without null
            // checks.
            MonthToMonth = BusinessRuleFieldFactory.CreateMonthToMonthField(metadata.MonthToMonth) ?? new BusinessRuleField<bool> { Value = false, IsVisible = false };
            Quantity = BusinessRuleFieldFactory.CreateQuantityField(metadata.Quantity) ?? new BusinessRuleField<double?> { Value = 1, IsVisible = false };
            UnitPrice = BusinessRuleFieldFactory.CreateUnitPriceField(metadata.UnitPrice, FormatPrice, true);
            TotalPrice = BusinessRuleFieldFactory.CreateTotalPriceField(metadata.TotalPrice, FormatPrice, false);
            Notes = BusinessRuleFieldFactory.CreateNotesField(metadata.Notes);

            // Dates and prices have no fallback; if any of the four is missing the user is told
            // and sent back, and IsInitialized stays false.
            if (StartDate == null || EndDate == null || UnitPrice == null || TotalPrice == null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                await NavigationService.NavigateBackAsync(true).ConfigureAwait(false);
                return;
            }

            // The price is loaded before the handlers are attached and before IsInitialized is
            // set, so filling UnitPrice here starts no calculation; the single first calculation
            // runs explicitly below.
            await LoadPriceAsync().ConfigureAwait(false);

            StartDate.ValueChanged += async (sender, e) => await OnPeriodOrPriceChangedAsync().ConfigureAwait(false);
            EndDate.ValueChanged += async (sender, e) => await OnPeriodOrPriceChangedAsync().ConfigureAwait(false);
            UnitPrice.ValueChanged += async (sender, e) => await OnPeriodOrPriceChangedAsync().ConfigureAwait(false);
            // Quantity does not enter the parking total, so a change only refreshes whether
            // Continue can run.
            Quantity.ValueChanged += (sender, e) => ContinueCommand?.ChangeCanExecute();

            IsInitialized = true;
            await CalculateParkingPriceAsync().ConfigureAwait(false);
            ContinueCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// The bay's monthly price from the price list of the centre's country, unless the rules
        /// already give one.
        /// </summary>
        private async Task LoadPriceAsync()
        {
            try
            {
                var prices = await ManagerService.GetPriceList(SelectedCentreLocation?.Address?.CountryIsoCode, ParkingProductTypeId.ToString(), _parkingInventoryId).ConfigureAwait(false);
                var today = DateTime.Today;
                // Keeps entries valid today, where a missing start or end counts as open, then
                // puts bay-specific entries (with an InventoryId) first. Example: a general entry
                // and one for this bay, both valid today, give the bay entry; if only expired
                // entries exist, price is null.
                var price = prices?
                    .Where(x => (!x.StartDate.HasValue || x.StartDate <= today) && (!x.EndDate.HasValue || x.EndDate >= today))
                    .OrderByDescending(x => x.InventoryId.HasValue)
                    .FirstOrDefault();

                // Stored even when the rules already supply a unit price, because the breakdown
                // call needs this id; a null price leaves it null and no total is calculated.
                _priceId = price?.Id;
                // A non-zero unit price from the rules wins; the list price only fills a zero one,
                // rounded to FormatPrice decimals.
                if (price != null && UnitPrice.Value == decimal.Zero)
                {
                    UnitPrice.Value = Math.Round(price.Value, FormatPrice);
                }

                if (price != null && _productVariantId == 0)
                {
                    _productVariantId = price.ProductVariantId;
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is only tracked; the page stays open with the rule prices and no
                // price id.
                await TelemetryService.TrackError(ex);
            }
        }

        private async Task OnPeriodOrPriceChangedAsync()
        {
            ContinueCommand?.ChangeCanExecute();
            await CalculateParkingPriceAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The total of the whole period at the unit price (pro-rated months included).
        /// </summary>
        private async Task CalculateParkingPriceAsync()
        {
            // Skipped until initialization ends, while a date is missing, without a price id, or
            // when the end is not after the start; for example start and end both 1 March leave
            // the previous total shown.
            if (!IsInitialized || !StartDate.Value.HasValue || !EndDate.Value.HasValue || string.IsNullOrEmpty(_priceId) || EndDate.Value <= StartDate.Value)
            {
                return;
            }

            try
            {
                // The flag is raised for the whole server call and lowered in finally, also after
                // an error.
                IsTotalPriceChanging = true;
                var breakdown = await ManagerService.GetParkingPriceBreakdown(_priceId, StartDate.Value.Value, EndDate.Value.Value, UnitPrice.Value).ConfigureAwait(false);
                if (breakdown != null)
                {
                    // The server total excluding tax, rounded to two places; a null breakdown
                    // keeps the old total.
                    TotalPrice.Value = Math.Round(breakdown.TotalContractAmountDueExcl, 2);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                IsTotalPriceChanging = false;
            }
        }

        /// <summary>
        /// Books the parking bay for the company from the start to the end date at the unit price.
        /// </summary>
        private async Task AddParkingCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                SetCancellationToken();
                // The confirmation dialog is closed before the request, so errors and results
                // appear over the page.
                await NavigationService.PopDialog().ConfigureAwait(false);

                // A bay id or location number that does not parse becomes 0, since the TryParse
                // results are not checked.
                int.TryParse(_parkingInventoryId, out var inventoryId);
                int.TryParse(SelectedCentreLocation?.LocationNumber, out var locationNumber);

                // The external reference is attached only when the selected related booking has an
                // inventory sale id; otherwise the list is null.
                var parkingSale = new BookingDto
                {
                    InventoryId = inventoryId,
                    InventoryDescription = ParkingInventoryName,
                    AccountId = Context?.SelectedAccount?.Id,
                    ContactId = ContactId,
                    LocationNumber = locationNumber,
                    ProductTypeId = ParkingProductTypeId,
                    ProductVariantId = _productVariantId,
                    RetainerMultiplier = _retainerMultiplier,
                    StartDate = StartDate.Value.Value,
                    EndDate = EndDate.Value.Value,
                    Price = UnitPrice.Value,
                    CurrencyCode = Currency?.Id,
                    IsMonthToMonthAgreement = MonthToMonth?.Value ?? false,
                    ExternalReferenceIds = string.IsNullOrEmpty(SelectedBooking?.InventorySaleId)
                        ? null
                        : new List<ExternalReference> { new ExternalReference { SystemName = "Titan/InventorySale/InventorySaleID", Identifier = SelectedBooking.InventorySaleId } }
                };

                var jobStatus = await ManagerService.AddParkingInventory(parkingSale, CancellationTokenSource.Token).ConfigureAwait(false);
                // A missing job status and a status of Failed in any letter case both count as
                // failure; the page stays open for another try.
                if (jobStatus == null || string.Equals(jobStatus.Status, "Failed", StringComparison.OrdinalIgnoreCase))
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), string.Format(Translator.Translate("AddBillingItemErrorMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                TelemetryService.TrackActionEvent(new AddBillingItemTelemetryAction(ServiceId.ToString(CultureInfo.InvariantCulture), ProductDescription, UnitPrice.Value.ToString(CultureInfo.InvariantCulture)));
                // Metadata is cleared only after a successful booking, so a failed attempt keeps
                // the rules for a retry.
                BilingMetadataService.ClearMetadata();
                await DialogService.DisplayMessage(Translator.Translate("Success"), string.Format(Translator.Translate("AddBillingItemSuccessMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);

                // Returns to upcoming billing when that navigation succeeds; if it reports false,
                // falls back to the category page.
                if (!await NavigationService.NavigateBackToAsync<Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel>(null, true).ConfigureAwait(false))
                {
                    await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, true).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message is shown only if the user is still on this page; the error
                // is tracked either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), string.Format(Translator.Translate("AddBillingItemTimeoutMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);
                }

                await TelemetryService.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), string.Format(Translator.Translate("AddBillingItemErrorMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
