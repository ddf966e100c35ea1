/*
 * Backs the shared screen state for adding a new billing item to a customer account or editing an
 * existing one, keeping prices, dates and contact details in business-rule fields that gate the
 * Continue command. Continue builds a confirmation message and opens an add or edit confirmation
 * dialog, and confirming that dialog sends the sale to the API service, with a cancellation token
 * that expires after a configured timeout. Quantity or unit price edits can be debounced into a
 * server-side total recalculation, and an optional discount check updates the total price field.
 * Busy state, the total-price-changing flag and the initialization flag together decide whether
 * Continue and the dialog commands can run, so each change to them refreshes those commands.
 * Picking a different contact leaves this page, and the flag passed back on return makes the
 * confirmation dialog reopen with the picked contact instead of reloading the business rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Subclasses provide LoadMetadataBusinessRules and may override the confirmation text, the
    /// add-dialog telemetry id and the Continue handling.
    /// </summary>
    public abstract class BaseBillingItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Both confirmation dialogs are built once in the constructor and reused; AddSale decides
        /// which one is shown and which confirm path runs.
        /// </summary>
        protected readonly BillingDialogViewModel _confirmationAddDialog;
        protected readonly BillingDialogViewModel _confirmationEditDialog;
        /// <summary>
        /// Read by ExecuteContinueAsync to find a mandatory setup fee for recurring items; this
        /// class never assigns it.
        /// </summary>
        protected BusinessRulesMetadata _businessRules;
        /// <summary>
        /// Debounce window in milliseconds used by DelayedTotalCalculation before it compares the
        /// values again.
        /// </summary>
        private const int ApiWaitPeriod = 500;

        private bool _isShortStay;
        private bool _addSale;
        private bool _isDirectSale;
        private string _description;
        private string _productDescription;
        private int _priceVersion;
        private int _priceId;
        private int _serviceId;

        private BusinessRuleField<string> _notes;
        private BusinessRuleField<DateTime?> _startDate;
        private BusinessRuleField<DateTime?> _endDate;
        private BusinessRuleField<DateTime?> _lastBilled;
        private BusinessRuleField<TimeSpan?> _startTimeRules;
        private BusinessRuleField<decimal> _totalPriceRules;
        private BusinessRuleField<decimal> _unitPrice;
        private BusinessRuleField<double?> _quantity;
        private BusinessRuleField<bool> _monthToMonth;
        private BillingServiceItem _selectedService;
        private RelationshipBooking _selectedBooking;
        private bool _isTotalPriceChanging;
        private string _contactEmail;
        private string _contactId;
        private int _categoryId;
        private Location _selectedCentreLocation;
        /// <summary>
        /// Set from the contact picker's return parameter; decides whether HandleLoadBusinessRules
        /// reloads rules or reopens the confirmation dialog.
        /// </summary>
        private bool _contactSelected = false;

        protected BusinessRuleField<DateTime?> _enabledEndDate;
        protected BusinessRuleField<DateTime?> _disabledEndDate;
        /// <summary>
        /// Stays false until HandleLoadBusinessRules has loaded the business rules, and while false
        /// CanExecuteContinue returns false.
        /// </summary>
        protected bool IsInitialized { get; set; } = false;

        public BaseBillingItemViewModel(INavigationService navigationService,
                                        INavigationStore navigationStore,
                                        ITranslator translator,
                                        IApiService managerService,
                                        IBilingMetadataService bilingMetadataService,
                                        IDialogService dialogService,
                                        IConfiguration configuration,
                                        IFormatSourceFactory formatSourceFactory,
                                        ITelemetryService telemetryService) : base(navigationService, navigationStore, managerService, toastMessageHelper: null, translator: translator, telemetryService: telemetryService, dialogService: dialogService)
        {
            // The toast helper is passed as null to the base class.
            Configuration = configuration;
            BilingMetadataService = bilingMetadataService;
            DateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            Category = CategoryType.BillingAndPayments;
            // The can-execute lambda is only re-read when ChangeCanExecute is called, which is why
            // IsTotalPriceChanging and SetIsBusy refresh it.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync,
                                               () => CanExecuteContinue);

            // EmailConfirmationMessage and AddEmailDialogTelemetryEventId are virtual and are read
            // here during base construction, so an override sees field initializers of a subclass
            // but nothing set in its constructor body.
            _confirmationAddDialog = new BillingDialogViewModel(navigationService,
                                                               EmailConfirmationMessage,
                                                               AddEmailDialogTelemetryEventId);

            _confirmationEditDialog = new BillingDialogViewModel(navigationService,
                                                                 EmailConfirmationMessage,
                                                                 TelemetryEventId.BillingItemEditDialog);

            // Both confirm commands are disabled while busy so a second tap cannot send the same
            // sale twice.
            _confirmationAddDialog.ConfirmCommand = new AsyncCommand(AddSaleCommandAsync,
                                                                    () => !IsBusy);
            _confirmationEditDialog.ConfirmCommand = new AsyncCommand(EditSaleCommandAsync,
                                                                  () => !IsBusy);

            // Passing false tells ExecuteChangeContactCommandAsync that the call comes from an
            // open dialog, which it pops before navigating.
            _confirmationAddDialog.ChangeCustomerCommand = new AsyncCommand(async () => await ExecuteChangeContactCommandAsync(false).ConfigureAwait(false),
                                                    () => !IsBusy);

            _confirmationEditDialog.ChangeCustomerCommand = new AsyncCommand(async () => await ExecuteChangeContactCommandAsync(false).ConfigureAwait(false),
                                                                             () => !IsBusy);

            // Defaults to true; the value is handed to the booking picker by
            // ExecuteBookingSelectionAsync.
            ChangeBooking = true;
        }

        public IConfiguration Configuration { get; }
        public IBilingMetadataService BilingMetadataService { get; }
        public IFormatSource DateTimeFormatSource { get; }

        public AsyncCommand ContinueCommand { get; }
        public AsyncCommand ChangeContextContactCommand { get; private set; }
        public AsyncCommand BookingSelectionCommand { get; private set; }
        public abstract Task LoadMetadataBusinessRules();

        public virtual TelemetryEventId AddEmailDialogTelemetryEventId { get; }
        /// <summary>
        /// Switches validation in CanExecuteContinue, end date handling in SetEndDate, setup fee
        /// handling in ExecuteContinueAsync and the recurring flag sent with a new sale.
        /// </summary>
        public bool IsReccuring { get; set; }

        public bool IsTotalPriceChanging
        {
            get => _isTotalPriceChanging;
            set
            {
                // Continue is refreshed only when the value actually changes, since a running
                // price calculation must block it.
                if (SetProperty(ref _isTotalPriceChanging, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }


        public int PriceVersion
        {
            get => _priceVersion;
            set => SetProperty(ref _priceVersion, value);
        }

        public int PriceId
        {
            get => _priceId;
            set => SetProperty(ref _priceId, value);
        }

        public int ServiceVersion { get; protected set; }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public int CategoryId
        {
            get => _categoryId;
            set => SetProperty(ref _categoryId, value);
        }


        public string ProductDescription
        {
            get => _productDescription;
            set => SetProperty(ref _productDescription, value);
        }

        public bool ChangeBooking { get; set; }

        /// <summary>
        /// Number of decimal places used to format prices, 2 when no location is selected.
        /// </summary>
        public int FormatPrice
        {
            get => SelectedCentreLocation?.PriceFormating ?? 2;
        }

        public BusinessRuleField<DateTime?> StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        public BusinessRuleField<DateTime?> EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }

        public BusinessRuleField<DateTime?> LastBilledDate
        {
            get => _lastBilled;
            set => SetProperty(ref _lastBilled, value);
        }

        public BusinessRuleField<TimeSpan?> StartTime
        {
            get => _startTimeRules;
            set => SetProperty(ref _startTimeRules, value);
        }

        public BusinessRuleField<double?> Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public BusinessRuleField<bool> MonthToMonth
        {
            get => _monthToMonth;
            set => SetProperty(ref _monthToMonth, value);
        }

        public BusinessRuleField<decimal> UnitPrice
        {
            get => _unitPrice;
            set => SetProperty(ref _unitPrice, value);
        }

        public BusinessRuleField<string> Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        public string ContactEmail
        {
            get => _contactEmail;
            set => SetProperty(ref _contactEmail, value);
        }

        public string ContactId
        {
            get => _contactId;
            set => SetProperty(ref _contactId, value);
        }

        public BusinessRuleField<decimal> TotalPrice
        {
            get => _totalPriceRules;
            set => SetProperty(ref _totalPriceRules, value);
        }

        public string CurrencySymbol
        {
            get => Currency?.Symbol;
        }

        public int ServiceId
        {
            get => _serviceId;
            set => SetProperty(ref _serviceId, value);
        }

        public bool IsShortBooking
        {
            get => _isShortStay;
            set => SetProperty(ref _isShortStay, value);
        }

        public bool IsDirectBooking
        {
            get => _isDirectSale;
            set => SetProperty(ref _isDirectSale, value);
        }

        public BillingServiceItem SelectedServiceItem
        {
            get => _selectedService;
            set => SetProperty(ref _selectedService, value);
        }

        public RelationshipBooking SelectedBooking
        {
            get => _selectedBooking;
            set => SetProperty(ref _selectedBooking, value);
        }

        public override Location SelectedCentreLocation
        {
            get => _selectedCentreLocation;
            set
            {
                // Currency, CurrencySymbol and FormatPrice are all read from the location, so
                // their change notifications are raised here by hand.
                if (SetProperty(ref _selectedCentreLocation, value))
                {
                    OnPropertyChanged(nameof(Currency));
                    OnPropertyChanged(nameof(CurrencySymbol));
                    OnPropertyChanged(nameof(FormatPrice));
                }
            }
        }

        /// <summary>
        /// Only SetAddSale writes the backing field, so the booking and contact commands stay in
        /// step with this mode.
        /// </summary>
        public bool AddSale => _addSale;
        public SaleItem SaleItem { get; set; }

        /// <summary>
        /// Replaced on every confirm by SetCancellationToken; its token is passed to the add and
        /// update calls.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Picks one of four translated templates: adding or editing, each with or without the
        /// selected booking's SaleId. The booking variants take the SaleId as a fourth argument.
        /// StartDate must hold a value and a location with a currency must be selected, because
        /// both are dereferenced without a null check.
        /// </summary>
        protected string BaseMessage
        {
            get
            {
                // With FormatPrice 2 a total of 150.5 is formatted with two decimals by the
                // currency's FormatValue.
                var totalPrice = Currency.FormatValue(TotalPrice.Value, FormatPrice);

                if (AddSale)
                {
                    return string.IsNullOrEmpty(SelectedBooking?.SaleId) ?
                                String.Format(Translator.Translate("BaseAddingBillingItemMessage"),
                                                        Description,
                                                        StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                        totalPrice) :

                                String.Format(Translator.Translate("BaseAddingBillingItemToBookingMessage"),
                                                        Description,
                                                        StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                        totalPrice,
                                                        SelectedBooking.SaleId);
                }

                return string.IsNullOrEmpty(SelectedBooking?.SaleId) ?
                                String.Format(Translator.Translate("BaseEditingBillingItemMessage"),
                                                        Description,
                                                        StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                        totalPrice) :

                                String.Format(Translator.Translate("BaseEditingBillingItemToBookingMessage"),
                                                        Description,
                                                        StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                        totalPrice,
                                                        SelectedBooking.SaleId);
            }
        }

        protected virtual string EmailConfirmationMessage { get; }

        protected bool CanExecuteContinue
        {

            get
            {
                // Continue stays off until the business rules are loaded, and also while any call
                // is in progress.
                if (!IsInitialized || IsBusy)
                {
                    return false;
                }

                if (IsReccuring)
                {
                    // For recurring items a month-to-month choice makes the end date irrelevant,
                    // so EndDate is only checked when MonthToMonth is false.
                    return StartDate.IsValid && (MonthToMonth.Value || EndDate.IsValid) &&
                                UnitPrice.IsValid &&
                                Quantity.IsValid &&
                                !IsTotalPriceChanging;
                }

                // One-off items need a valid start time instead of an end date; recurring items
                // never check StartTime.
                var turnAroundTime = StartDate.IsValid &&
                              StartTime.IsValid &&
                              UnitPrice.IsValid &&
                              Quantity.IsValid &&
                              !IsTotalPriceChanging;

                return turnAroundTime;
            }

        }

        protected Currency Currency
        {
            get => SelectedCentreLocation?.Currency;
        }

        /// <summary>
        /// Seconds before an add or edit call is cancelled; a missing or non-numeric setting such
        /// as "abc" falls back to 60, while "90" gives 90.
        /// </summary>
        protected int PollingTimeout
        {
            get
            {
                var configurationValue = Configuration.GetString("jobStatusPollingTimeout");
                return int.TryParse(configurationValue, out var timeout) ? timeout : 60;
            }
        }

        /// <summary>
        /// Does nothing unless both dates are given. Asks the API for the discount rule of the
        /// service over the date range and copies its hasDiscounts flag into
        /// TotalPrice.HasDiscount. Errors are only sent to telemetry, and the finally block always
        /// clears the busy and total-changing flags.
        /// </summary>
        public async Task CheckServiceDiscount(string locationNumber, string accountId, string serviceId, DateTime? startDate, DateTime? endDate, bool isVolumeSales = false)
        {
            if (startDate.HasValue && endDate.HasValue)
            {
                try
                {
                    await SetIsBusy(true).ConfigureAwait(false);

                    // Marks the total as changing so Continue is disabled while the rule is
                    // fetched.
                    IsTotalPriceChanging = true;
                    var hasBusinessRule = await ManagerService.GetServiceDiscountBusinessRule(locationNumber, accountId, serviceId, startDate.Value, endDate.Value, isVolumeSales).ConfigureAwait(false);

                    // Finds the UI field named TotalPrice and reads its hasDiscounts option as
                    // text; a missing result, field or options list yields null.
                    var hasDiscounts = hasBusinessRule?.UiFieldDto?.FirstOrDefault(x => x?.Name == "TotalPrice")?.Options?.FirstOrDefault(x => x.Key == "hasDiscounts").Value;

                    // Only text that parses as a boolean, such as "true" or "False", changes the
                    // flag; anything else leaves HasDiscount as it was.
                    if (bool.TryParse(hasDiscounts, out var hasDis))
                    {
                        TotalPrice.HasDiscount = hasDis;
                    }

                    IsTotalPriceChanging = false;
                }
                catch (Exception ex)
                {
                    await TelemetryService.TrackError(ex);
                }
                finally
                {
                    IsTotalPriceChanging = false;
                    await SetIsBusy(false).ConfigureAwait(false);
                }
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            // The customer context is loaded here, before OnNavigatedToAsync, which relies on it
            // to check for a selected account.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            // The contact picker sends this flag back when a contact was chosen, and
            // HandleLoadBusinessRules reads it later.
            if (navigationParameters.TryGetValue("contactPicker.SelectedContact", out bool isContactSelected))
            {
                _contactSelected = isContactSelected;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Without a selected account there is nothing to bill against, so the page goes back
            // to the navigation item page.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                // No context
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>(null, true).ConfigureAwait(false);
            }
        }

        public override async Task<bool> OnNavigatingAway()
        {
            // Always asks the user before leaving and returns their answer, so unsaved edits are
            // not discarded silently.
            var confirmationResult = await ShowConfirmationDialogAsync().ConfigureAwait(false);

            return confirmationResult;
        }

        /// <summary>
        /// Confirm handler of the edit dialog. It fetches the current sale, overwrites the fields
        /// this page edits, sets end date and delivery time through SetEndDate and sends the update
        /// with a token that times out after PollingTimeout seconds. An empty response counts as
        /// failure; success is tracked, shown to the user and followed by a return to the upcoming
        /// bill page.
        /// </summary>
        public async Task EditSaleCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // Must run before the API calls so the update uses a fresh token and any earlier
                // pending call is cancelled.
                SetCancellationToken();

                // The dialog is closed before the slow calls so the busy state shows on the page
                // itself.
                await NavigationService.PopDialog().ConfigureAwait(false);

                // The sale is reloaded from the server so fields this page does not edit keep
                // their stored values in the update.
                var currentSale = await ManagerService.GetSale(SaleItem.Id).ConfigureAwait(false);

                SaleItemDto saleItemDto = currentSale;

                // Dates are sent in the service date format with the invariant culture, so the
                // device's language does not change the text sent to the service.
                saleItemDto.StartDate = StartDate.Value.HasValue ? StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture) : null;
                // An empty quantity is sent as 0.
                saleItemDto.Quantity = Quantity.Value ?? default;
                saleItemDto.TotalPriceExTax = TotalPrice.Value;
                saleItemDto.UnitPriceExTax = UnitPrice.Value;
                saleItemDto.Comments = Notes.Value;
                saleItemDto.PriceVersion = PriceVersion;
                saleItemDto.PriceId = PriceId;
                saleItemDto.ContactId = ContactId;
                saleItemDto.Email = ContactEmail;
                SetEndDate(saleItemDto);

                var postResult = await ManagerService.UpdateSale(SaleItem.Id, saleItemDto, CancellationTokenSource.Token).ConfigureAwait(false);

                // The update call reports failure through a null or empty result rather than an
                // exception, so it is checked here.
                if (string.IsNullOrEmpty(postResult))
                {
                    string errorMessage = string.Format(Translator.Translate("EditBillingItemErrorMessage"), Description);
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), errorMessage, Translator.Translate("Ok")).ConfigureAwait(false);
                    await TelemetryService.TrackError(new Exception(errorMessage));
                    return;
                }

                TelemetryService.TrackActionEvent(new EditBillingItemTelemetryAction(SaleItem?.ServiceId, SaleItem?.Title, SaleItem?.Id));

                await DialogService.DisplayMessage(Resources.AppResources.Success, $"{Description} has been successfully edited.", Translator.Translate("Ok")).ConfigureAwait(false);
                await NavigationService.NavigateBackToAsync<Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel>(null, true).ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message is shown only if the user is still on this page, since the
                // call may finish after they have navigated elsewhere.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), string.Format(Translator.Translate("EditBillingItemTimeoutMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);
                }

                await TelemetryService.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), string.Format(Translator.Translate("EditBillingItemErrorMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
                // Continue is refreshed once more after the busy flag is cleared.
                this.ContinueCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Switches between add and edit mode. The booking selection and change-contact commands
        /// exist only in add mode and are null otherwise, and property change notifications let
        /// bindings pick up the new instances. Setting the same value again does nothing.
        /// </summary>
        public void SetAddSale(bool value)
        {
            if (_addSale == value) return;

            _addSale = value;

            BookingSelectionCommand = value ? new AsyncCommand(ExecuteBookingSelectionAsync) : null;
            OnPropertyChanged(nameof(BookingSelectionCommand));

            // The true argument marks a change made from the page, so
            // ExecuteChangeContactCommandAsync does not try to close a dialog.
            ChangeContextContactCommand = value ? new AsyncCommand(() => ExecuteChangeContactCommandAsync(true)) : null;
            OnPropertyChanged(nameof(ChangeContextContactCommand));
        }

        /// <summary>
        /// Debounces price edits: it stores quantity and unit price, waits ApiWaitPeriod, and asks
        /// the server for a new total only if the value named by the flags has not changed
        /// meanwhile. If quantity goes from 3 to 35 within the window, the call started for 3 sees
        /// 35 and skips, and the call started for 35 sees no change and recalculates.
        /// </summary>
        protected async Task DelayedTotalCalculation(bool unit, bool quantity)
        {
            // A zero quantity or zero unit price skips the calculation; a null quantity is not
            // equal to 0 and is let through.
            if (Quantity.Value == 0 || UnitPrice.Value == 0) return;
            await SetIsBusy(true).ConfigureAwait(false);
            var quantityBefore = Quantity.Value;
            var unitPriceBefore = UnitPrice.Value;
            await Task.Delay(ApiWaitPeriod).ConfigureAwait(false);
            // When the quantity flag is set but the quantity moved, the unit price check below
            // still gets its chance.
            if ((quantityBefore == Quantity.Value) && quantity)
            {
                await CalculateSaleTask().ConfigureAwait(false);
            }
            else if ((unitPriceBefore == UnitPrice.Value) && unit)
            {
                await CalculateSaleTask().ConfigureAwait(false);
            }
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the service id, quantity, unit price override and location to the price
        /// calculation endpoint and writes the rounded total back into TotalPrice. Errors only
        /// reach telemetry, leaving the previous total in place.
        /// </summary>
        protected async Task CalculateSaleTask()
        {
            // Set before the try so the finally block clears it on every path, including the early
            // return when no location is selected.
            IsTotalPriceChanging = true;
            try
            {
                if (string.IsNullOrEmpty(SelectedCentreLocation?.LocationNumber)) return;
                var saleItem = new SaleItemPrice()
                {
                    ItemId = ServiceId,
                    Quantity = Quantity.Value ?? default,
                    OverrideUnitPrice = UnitPrice.Value,
                    BookingLocationNumber = SelectedCentreLocation?.LocationNumber,
                };

                var calculatedPrice = await ManagerService.CalculateItemPrice(saleItem).ConfigureAwait(false);
                if (calculatedPrice != null)
                {
                    // Decimal rounding here defaults to banker's rounding, so 10.125 becomes 10.12
                    // and 10.135 becomes 10.14.
                    TotalPrice.Value = Math.Round(calculatedPrice.TotalAmount, 2);
                }
            }
            catch(Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                IsTotalPriceChanging = false;
            }
        }

        /// <summary>
        /// Runs after the base busy change and switches to the main thread, because the dialog
        /// confirm and change-customer commands and Continue all depend on IsBusy and must re-read
        /// their can-execute state there.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith((task) => Device.BeginInvokeOnMainThread(() =>
            {
                _confirmationAddDialog?.ConfirmCommand?.ChangeCanExecute();
                _confirmationEditDialog?.ConfirmCommand?.ChangeCanExecute();
                _confirmationAddDialog?.ChangeCustomerCommand?.ChangeCanExecute();
                _confirmationEditDialog?.ChangeCustomerCommand?.ChangeCanExecute();
                ContinueCommand?.ChangeCanExecute();
            }));
        }

        /// <summary>
        /// Runs on the main thread. Without a picked contact, it takes the contact from the
        /// customer context, loads the business rules and only then sets IsInitialized so Continue
        /// can turn on. After returning from the contact picker it takes the picked contact's name
        /// and email from the metadata service and reopens the confirmation dialog for the current
        /// mode, without loading the rules again.
        /// </summary>
        protected void HandleLoadBusinessRules()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!_contactSelected)
                {
                    _confirmationAddDialog.ContactSelected = Context?.AssociatedContact?.FullName;
                    _confirmationEditDialog.ContactSelected = Context?.AssociatedContact?.FullName;
                    _confirmationAddDialog.Email = Context?.AssociatedContact?.Email;
                    _confirmationEditDialog.Email = Context?.AssociatedContact?.Email;
                    ContactEmail = Context?.AssociatedContact?.Email;
                    ContactId = Context?.AssociatedContact?.Id;

                    // IsInitialized is set only after this await, so Continue stays disabled until
                    // the rules are in place.
                    await LoadMetadataBusinessRules().ConfigureAwait(false);
                    IsInitialized = true;
                }
                else
                {
                    _confirmationAddDialog.ContactSelected = BilingMetadataService?.BusinessRulesMetadata?.ContactSelected;
                    _confirmationAddDialog.Email = BilingMetadataService?.BusinessRulesMetadata?.ContactEmailSelected;
                    _confirmationEditDialog.ContactSelected = BilingMetadataService?.BusinessRulesMetadata?.ContactSelected;
                    _confirmationEditDialog.Email = BilingMetadataService?.BusinessRulesMetadata?.ContactEmailSelected;
                    ContactEmail = BilingMetadataService?.BusinessRulesMetadata?.ContactEmailSelected;
                    if (AddSale)
                    {
                        NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationAddDialog);
                    }
                    else
                    {
                        NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationEditDialog);
                    }
                }
            });
        }

        /// <summary>
        /// For recurring items with a mandatory setup fee, it builds an extra setup message and
        /// stores it on both dialogs. In every case it then sets the recurring flag and the base
        /// message on the dialog for the current mode and shows it. The sale itself is sent only
        /// when that dialog's confirm command runs.
        /// </summary>
        protected virtual async Task ExecuteContinueAsync()
        {
            if (IsReccuring)
            {
                if (_businessRules?.MandatoryFee != null)
                {
                    // The fee comes as text and is parsed with the current culture; if it does not
                    // parse, the extra setup message is cleared.
                    if (decimal.TryParse(_businessRules.MandatoryFee.Pricing?.TotalPrice, out var feeAmount))
                    {
                        var formattedFeeAmount = Currency.FormatValue(feeAmount, FormatPrice);
                        // The setup message mirrors BaseMessage: with a booking SaleId the booking
                        // variant is used and the id goes in as the fourth argument.
                        var message = string.IsNullOrEmpty(SelectedBooking?.SaleId) ?
                            string.Format(Translator.Translate("AddingSetupMessage"),
                                                Description,
                                                StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                formattedFeeAmount) :

                            string.Format(Translator.Translate("AddingSetupToBookingMessage"),
                                                Description,
                                                StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat()),
                                                formattedFeeAmount,
                                                SelectedBooking.SaleId);

                        _confirmationAddDialog.AdditionalSale = message;
                        _confirmationEditDialog.AdditionalSale = message;
                        _confirmationAddDialog.IsRecurring = IsReccuring;
                        _confirmationEditDialog.IsRecurring = IsReccuring;
                    }
                    else
                    {
                        _confirmationAddDialog.AdditionalSale = null;
                        _confirmationEditDialog.AdditionalSale = null;
                        _confirmationAddDialog.IsRecurring = IsReccuring;
                        _confirmationEditDialog.IsRecurring = IsReccuring;
                    }
                }

                // if setup fee is available, show setup fee message will be appended with base message
                if (AddSale)
                {
                    _confirmationAddDialog.IsRecurring = IsReccuring;
                    _confirmationAddDialog.SaleDescription = BaseMessage;
                    NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationAddDialog);
                }
                else
                {
                    _confirmationEditDialog.IsRecurring = IsReccuring;
                    _confirmationEditDialog.SaleDescription = BaseMessage;
                    NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationEditDialog);
                }
            }
            else
            {
                // One-off items never show a setup fee message.
                if (AddSale)
                {
                    _confirmationAddDialog.IsRecurring = IsReccuring;
                    _confirmationAddDialog.SaleDescription = BaseMessage;
                    NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationAddDialog);
                }
                else
                {
                    _confirmationEditDialog.IsRecurring = IsReccuring;
                    _confirmationEditDialog.SaleDescription = BaseMessage;
                    NavigationService.TryDisplayDialogWithContent<BillingDialogViewModel>("thl-apartment", Translator.Translate("PleaseConfirmTitle"), _confirmationEditDialog);
                }
            }
        }

        /// <summary>
        /// Cancels and disposes any previous source so a call still waiting on it stops, then
        /// creates a new one that cancels itself after PollingTimeout seconds, 60 by default. Add
        /// and edit call this before their API calls and catch the resulting TaskCanceledException.
        /// </summary>
        protected void SetCancellationToken()
        {
            if (CancellationTokenSource != null && CancellationTokenSource.Token.CanBeCanceled)
            {
                CancellationTokenSource.Cancel();
                CancellationTokenSource.Dispose();
            }
            CancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }



        /// <summary>
        /// Fills the end date, and for one-off items the delivery time, on the outgoing sale.
        /// Recurring items take one of three end dates: five years after the start for a direct
        /// month-to-month item, the booking's end date for a booked month-to-month item, or the
        /// entered end date otherwise.
        /// </summary>
        private void SetEndDate(SaleItemDto saleItem)
        {
            if (IsReccuring)
            {
                var hasValue = MonthToMonth.Value;
                // If direct booking and MTM selected then EndDate is Set to 5 years from Start Date
                if (hasValue && IsDirectBooking)
                {
                    saleItem.EndDate = StartDate.Value.Value.AddYears(5).ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture);
                }
                else if (hasValue && !IsDirectBooking)
                {
                    // Unlike the other branches this uses the year-month-date format, and it needs
                    // a selected booking.
                    saleItem.EndDate = SelectedBooking.EndDate.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.YearMonthDate), CultureInfo.InvariantCulture);
                }
                else
                {
                    // A null end date is sent as null.
                    saleItem.EndDate = EndDate.Value?.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // A start time of 9 hours 5 minutes is sent as "09:05"; a null time is sent as
                // null.
                saleItem.DeliveryTime = StartTime.Value?.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                // A one-off item ends on its start date.
                saleItem.EndDate = StartDate.Value.Value.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Opens the booking picker with the change-booking flag and the current category.
        /// </summary>
        private async Task ExecuteBookingSelectionAsync()
        {
            var parameters = new NavigationParameters
            {
                {"changeBooking", ChangeBooking},
                {"Category", this.Category}
            };
            await NavigationService.NavigateAsync<CustomerBookingsViewModel>(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Confirm handler of the add dialog. It builds a new sale from the page fields, links a
        /// booking and a contact reference when available, closes the dialog and posts the sale
        /// with a token that times out after PollingTimeout seconds. An empty response counts as
        /// failure; success is tracked, shown to the user and followed by a return to the upcoming
        /// bill page, or to the category page if that is not in the stack.
        /// </summary>
        private async Task AddSaleCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                SetCancellationToken();

                // A missing or non-numeric location number leaves 0 as the booking location.
                int.TryParse(SelectedCentreLocation?.LocationNumber, out var locationNumberAsInt);

                var saleItemDto = new SaleItemDto
                {
                    StartDate = StartDate.Value?.ToString(DateTimeFormatSource.GetFormat(DateTimeFormats.ServiceDateFormat), CultureInfo.InvariantCulture),
                    BookingLocationNumber = locationNumberAsInt,
                    AccountId = Context?.SelectedAccount?.Id,
                    Quantity = Quantity.Value ?? default,
                    TotalPriceExTax = TotalPrice.Value,
                    UnitPriceExTax = UnitPrice.Value,
                    Comments = Notes.Value,
                    ServiceId = ServiceId,
                    PriceVersion = PriceVersion,
                    PriceId = PriceId,
                    IsRecurring = IsReccuring
                };


                // A booking id is attached only for booked sales whose inventory sale id is
                // numeric; direct bookings never carry one.
                if (!IsDirectBooking && int.TryParse(SelectedBooking?.InventorySaleId, out var integerSaleId))
                {
                    saleItemDto.BookingId = integerSaleId;
                }

                saleItemDto.ContactId = ContactId;
                saleItemDto.Email = ContactEmail;
                // End Date
                SetEndDate(saleItemDto);

                // The contact is looked up by location and contact id; when one is found its
                // credit card contact id is added as an external reference to the sale.
                var contact = await ManagerService.GetContactInfoForLocationById(saleItemDto.BookingLocationNumber, saleItemDto.ContactId).ConfigureAwait(false);

                if (contact != null)
                {
                    saleItemDto.ExternalReferenceIds = new List<ExternalReference>
                    {
                        new ExternalReference
                        {
                            SystemName = "Titan/Contact/ContactID",
                            Identifier = contact.CreditCardContactId.ToString()
                        }
                    };
                }


                // The dialog is closed only after the contact lookup, just before the add call.
                await this.NavigationService.PopDialog().ConfigureAwait(false);

                var postresult = await ManagerService.AddSale(IsReccuring, saleItemDto, CancellationTokenSource.Token).ConfigureAwait(false);

                // As with the update, failure is reported through a null or empty result.
                if (string.IsNullOrEmpty(postresult))
                {
                    string errorMessage = string.Format(Translator.Translate("AddBillingItemErrorMessage"), Description);
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), errorMessage, Translator.Translate("Ok")).ConfigureAwait(false);
                    await TelemetryService.TrackError(new Exception(errorMessage));
                    return;
                }

                TelemetryService.TrackActionEvent(new AddBillingItemTelemetryAction(
                    saleItemDto?.ServiceId.ToString(CultureInfo.InvariantCulture),
                    ProductDescription,
                    saleItemDto?.UnitPriceExTax.ToString(CultureInfo.InvariantCulture)));

                await DialogService.DisplayMessage(Translator.Translate("Success"), string.Format(Translator.Translate("AddBillingItemSuccessMessage"), Description), Translator.Translate("Ok")).ConfigureAwait(false);

                // NavigateBackToAsync returns false when the upcoming bill page is not in the
                // stack, and then the category page is used instead.
                if (!await NavigationService.NavigateBackToAsync<Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel>(null, true).ConfigureAwait(false))
                {
                    await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, true).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message is skipped when the user has already left this page.
                if(this == NavigationService.CurrentViewModel)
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

        /// <summary>
        /// Opens the contact picker for the current account. A false argument means the call came
        /// from a confirmation dialog, which is closed first; the same flag is passed on to the
        /// picker. Errors only reach telemetry.
        /// </summary>
        private async Task ExecuteChangeContactCommandAsync(bool contextChanged)
        {
            try
            {
                if (!contextChanged)
                {
                    await NavigationService.PopDialog().ConfigureAwait(false);
                }

                // The context account is wrapped in a search result, the form the picker takes for
                // its selected account.
                var selectedAccount = new AccountSearchResult(Context?.SelectedAccount);
                var parameters = new NavigationParameters
                {
                    {"changeContactContext", contextChanged},
                    {"selectedAccount", selectedAccount},
                    {"Category", this.Category}
                };

                await NavigationService.NavigateAsync<ContactPickerViewModel>(parameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a warning confirmation about discarding changes and returns the user's choice;
        /// used by OnNavigatingAway.
        /// </summary>
        private async Task<bool> ShowConfirmationDialogAsync()
        {
            string icon = "thl-warning";
            string title = Translator.Translate("PleaseConfirmTitle");
            string description = Translator.Translate("LeavePageAndDiscardChangesMessage");

            var confirmationResult = await NavigationService.TryDisplayConfirmationDialogWithDescription(icon, title, description, TelemetryEventId.BillingLeavePageWithoutSavingDialog).ConfigureAwait(false);

            return confirmationResult;
        }
    }
}
