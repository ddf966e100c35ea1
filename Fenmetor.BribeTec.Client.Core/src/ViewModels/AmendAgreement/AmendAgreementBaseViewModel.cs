/*
 * Drives an agreement-amendment screen. It takes an order, related agreements and rule-engine
 * metadata from navigation and turns the metadata into bindable properties. It reprices the
 * agreement whenever the end date, month-to-month flag, inventory or all-inclusive flag changes,
 * and finally builds or updates an order and moves to a preview page. Pricing goes through
 * CalculateRenewalPrice, which builds an AgreementPriceRequest from scratch or from
 * LastAgreementPriceRequest, skips the server when AnyChange finds nothing new, and rolls the
 * changed field back on failure. InitializeSpecificJourneyData relies on the properties
 * InitializeAsync fills, and its Initial* snapshots become the previous side of the first price
 * request. Confirming saves the order only while it still matches the last priced request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// T fixes which metadata type OnNavigatingToAsync reads under the "breMetadata" key and hands
    /// to InitializeAsync; subclasses supply the two telemetry ids and may override the virtual
    /// pricing, order and availability hooks.
    /// </summary>
    public abstract class AmendAgreementBaseViewModel<T> : AmendAgreementBaseCommonViewModel<T> where T : BreAmendAgreementBaseMetadata
    {
        private readonly IUsersService _usersService;
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _renewalPrice;
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _overridePrice;
        private ValidatableBreProperty<BreIntFieldProperty, int?> _numberOfOccupants;
        private BreStringFieldProperty _inventory;
        /// <summary>
        /// Currency for the term-tier dialog, taken from the metadata's commission currency info;
        /// the decimal count below stays 0 when that info is absent.
        /// </summary>
        private Currency _comissionTermsCurrency;
        private int _commissionTermsCurrencyNumberOfDecimals;
        /// <summary>
        /// Set once InitializeAsync has run with non-null metadata, so arriving at this page again
        /// does not overwrite the properties a second time.
        /// </summary>
        private bool _isInitialized;
        private bool _isAllInclusiveAvailable;
        private BreBoolProperty _isCentrallyRenewed;
        private BreBoolFieldProperty _isMonthToMonth;
        private BreBoolFieldProperty _isAllInclusive;
        private InventorySelection _selectedInventory;
        /// <summary>
        /// True while a price request is in flight; CalculateRenewalPrice checks it to drop
        /// overlapping calls.
        /// </summary>
        private bool _isAgreementPriceCalculating;
        private SelectUserItem _selectedUser;
        private IEnumerable<LocationOffer> _locationOffers;

        public abstract override TelemetryEventId TelemetryEventId { get; }

        public abstract override TelemetryRootEventId TelemetryRootEventId { get; }

        protected AgreementSaleType AgreementSaleTypeId { get; set; } = AgreementSaleType.Renewal;

        /// <summary>
        /// Commands wrap the Execute methods below; the users service is kept only for the employee
        /// picker in NavigateToUserSelectionPageAsync.
        /// </summary>
        protected AmendAgreementBaseViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService apiManagerService, IToastMessageHelper toastMessageHelper, ITranslator translator, IConfiguration configuration, IBreMetadataFactory breMetadataFactory, IFormatSourceFactory formatSourceFactory, IUsersService usersService, ITelemetryService telemetryService, IDialogService dialogService) : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
            ShowTermTierPricesCommand = new Xamarin.Forms.Command(() => ExecuteShowTermTierPricesCommand());
            AllInclusiveNotAvailableInfoCommand = new AsyncCommand(async () => await ExecuteAllInclusiveNotAvailableInfoCommand());
            NavigateToSelectInventoryPageCommand = new AsyncCommand(async () => await ExecuteNavigateToSelectInventoryPageCommandAsync());
            _usersService = usersService;
        }

        public Command ShowTermTierPricesCommand { get; }

        public AsyncCommand AllInclusiveNotAvailableInfoCommand { get; }

        public AsyncCommand NavigateToSelectInventoryPageCommand { get; }

        /// <summary>
        /// Prefers the chosen inventory's name and falls back to the metadata's inventory text,
        /// which is why both the Inventory and SelectedInventory setters raise a change for this
        /// derived property.
        /// </summary>
        public string InventoryName => SelectedInventory != null ? SelectedInventory.InventoryName : Inventory?.CurrentValue;

        public BreStringFieldProperty Inventory
        {
            get => _inventory;
            set
            {
                if (SetProperty(ref _inventory, value))
                {
                    OnPropertyChanged(nameof(InventoryName));
                }
            }
        }

        public InventorySelection SelectedInventory
        {
            get => _selectedInventory;
            set
            {
                if (SetProperty(ref _selectedInventory, value))
                {
                    OnPropertyChanged(nameof(InventoryName));

                    // The product type may have changed, so all-inclusive availability is read
                    // again from LocationOffers for the new type.
                    UpdateIsAllInclusiveAvailable();
                }
            }
        }

        public BreBoolProperty IsCentrallyRenewed
        {
            get => _isCentrallyRenewed;
            set => SetProperty(ref _isCentrallyRenewed, value);
        }

        public BreBoolFieldProperty IsMonthToMonth
        {
            get => _isMonthToMonth;
            set => SetProperty(ref _isMonthToMonth, value);
        }

        public BreBoolFieldProperty IsAllInclusive
        {
            get => _isAllInclusive;
            set => SetProperty(ref _isAllInclusive, value);
        }

        public bool IsAllInclusiveAvailable
        {
            get => _isAllInclusiveAvailable;
            set => SetProperty(ref _isAllInclusiveAvailable, value);
        }

        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> RenewalPrice
        {
            get => _renewalPrice;
            set
            {
                // Detach from the outgoing instance before replacing it and attach to the incoming
                // one afterwards, so only the current price object's validity changes reach
                // ValidatableProperty_IsValidChanged. Assigning the same instance detaches and
                // then reattaches, which leaves one subscription, not two.
                if (RenewalPrice != null)
                {
                    RenewalPrice.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _renewalPrice, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (RenewalPrice != null)
                {
                    RenewalPrice.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> OverridePrice
        {
            get => _overridePrice;
            set
            {
                // Same detach, set, reattach pattern as RenewalPrice, keeping a single
                // subscription on the current override price.
                if (OverridePrice != null)
                {
                    OverridePrice.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _overridePrice, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (OverridePrice != null)
                {
                    OverridePrice.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreIntFieldProperty, int?> NumberOfOccupants
        {
            get => _numberOfOccupants;
            set
            {
                // Same pattern again for the occupant count, so its validity changes also refresh
                // Continue.
                if (NumberOfOccupants != null)
                {
                    NumberOfOccupants.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _numberOfOccupants, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (NumberOfOccupants != null)
                {
                    NumberOfOccupants.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public bool IsAgreementPriceCalculating
        {
            get => _isAgreementPriceCalculating;
            set
            {
                // Continue is re-evaluated both when pricing starts and when it ends.
                if (SetProperty(ref _isAgreementPriceCalculating, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Offers from the metadata; CheckIsAllInclusiveAvailable searches them for the selected
        /// product type.
        /// </summary>
        protected IEnumerable<LocationOffer> LocationOffers
        {
            get => _locationOffers;
            set => SetProperty(ref _locationOffers, value);
        }

        protected IEnumerable<CommissionTerm> CommissionTerms { get; set; }

        protected OrderDto Order { get; set; }

        protected List<Agreement> RelatedAgreements { get; set; }

        /// <summary>
        /// InitializeSpecificJourneyData captures the Initial* baselines
        /// (OnIsMonthToMonthValueChanged also overwrites the month-to-month one).
        /// CreateNewAgreementPriceRequest uses them as the Previous* side of the first request, and
        /// ResetToPreviousValues restores them if that request fails.
        /// </summary>
        protected DateTime InitialEndDate { get; set; }

        protected InventorySelection InitialInventory { get; set; }

        protected bool InitialIsMonthToMonth { get; set; }

        protected bool InitialIsAllInclusive { get; set; }

        /// <summary>
        /// Request behind the current prices, null until a price call succeeds. Later requests are
        /// cloned from it, and ValidateOrder checks the order against it.
        /// </summary>
        protected AgreementPriceRequest LastAgreementPriceRequest { get; set; }

        /// <summary>
        /// Log id from the last successful price response. It is 0 until then, which UpdateOrder
        /// treats as none and so keeps the order's existing id.
        /// </summary>
        protected int PricingLogId { get; set; }

        protected decimal RenewalListPrice { get; set; }

        /// <summary>
        /// Keyed by product type id; ExecuteConfirmCommandAsync passes the entry for the selected
        /// inventory to the preview.
        /// </summary>
        protected Dictionary<int, OsaConfiguration> ProductOsaConfigurations { get; set; }

        protected SelectUserItem SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // Base handling runs first. The order is read before the metadata because
            // InitializeAsync builds SelectedInventory and SelectedUser from Order.
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            try
            {
                if (navigationParameters.TryGetValue("order", out OrderDto order))
                {
                    Order = order;
                }

                if (navigationParameters.TryGetValue("relatedAgreements", out List<Agreement> relatedAgreements))
                {
                    RelatedAgreements = relatedAgreements;
                }

                // Metadata is applied only on the first arrival with metadata present.
                if (navigationParameters.TryGetValue("breMetadata", out T breMetadata)
                    && !_isInitialized)
                {
                    await InitializeAsync(breMetadata).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Failures are tracked and swallowed, leaving the page with whatever was set
                // before the exception.
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Reacts to a new end date. When the month-to-month toggle is visible, an end up to three
        /// months after the start is treated as month-to-month instead of being priced: if the flag
        /// is already on, the date is cleared; otherwise the flag is switched on and the method
        /// returns. For example, an end two months after the start takes this branch, while one
        /// four months after sets the flag off and falls through to pricing.
        /// </summary>
        protected async Task OnEndDateValueChanged(DateTime? endDate)
        {
            var canSetIsMonthToMonth = IsMonthToMonth?.IsVisible ?? false;
            if (canSetIsMonthToMonth && endDate.HasValue)
            {
                // StartDate.Value.Value assumes a start date is set. The comparison is inclusive,
                // so exactly three months counts as short.
                if (endDate <= StartDate.Value.Value.AddMonths(3))
                {
                    if (IsMonthToMonth.CurrentValue == true)
                    {
                        EndDate.Value = null;
                    }
                    else
                    {
                        IsMonthToMonth.CurrentValue = true;
                    }
                    return;
                }

                IsMonthToMonth.CurrentValue = false;
            }

            ContinueCommand?.ChangeCanExecute();
            // The callerName EndDate makes the next request refresh both the end date and the
            // month-to-month field.
            await CalculateRenewalPrice(nameof(EndDate)).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the open dialog, lets the user pick an internal employee and then continues. If
        /// the picker returns nothing and this view model is no longer current, the flow stops. If
        /// it is still current, ExecuteContinueAsync runs with the previously selected user.
        /// </summary>
        protected async Task NavigateToUserSelectionPageAsync()
        {
            await NavigationService.PopDialog().ConfigureAwait(false);

            var selectedUser = await NavigationService.NavigateToUserSelectionPageAsync(
                                        _usersService.GetInternalUsersAsync,
                                        "selectEmployeeIdentifier",
                                        Translator.Translate("SelectUser"),
                                        TelemetryRootEventId).ConfigureAwait(false);
            if (selectedUser != null)
            {
                SelectedUser = selectedUser;
            }
            else if (this != NavigationService.CurrentViewModel)
            {
                return;
            }

            await ExecuteContinueAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Submits the amendment: closes the dialog, shows busy, runs the move warning hook for
        /// Move actions and creates or updates the order. On success it shows the success message
        /// and replaces this page with the preview. An empty order id means ValidateOrder rejected
        /// the order or the service returned none; both cases show errorMessage. Busy is cleared in
        /// finally on every path, including the early return.
        /// </summary>
        protected async Task ExecuteConfirmCommandAsync(string successMessage, string errorMessage, string timeoutMessage)
        {
            try
            {
                await NavigationService.PopDialog().ConfigureAwait(false);

                await SetIsBusy(true).ConfigureAwait(false);

                if (Action == AmendAgreementAction.Move)
                {
                    await ShowMoveInitiationWarningDialog().ConfigureAwait(false);
                }

                var orderId = await CreateOrUpdateOrder().ConfigureAwait(false);

                if (string.IsNullOrEmpty(orderId))
                {
                    await TelemetryService.TrackError(new Exception(errorMessage));
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), errorMessage, Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                TelemetryService.TrackActionEvent(new SubmitAmendUpcomingRenewalTelemetryAction(Agreement?.BookingId, orderId, Agreement?.Price.ToString(CultureInfo.InvariantCulture), Agreement?.Title));

                await DialogService.DisplayMessage(Translator.Translate("Success"), successMessage, Translator.Translate("Ok")).ConfigureAwait(false);

                // The agreement handed to the preview carries the chosen start and the actual end,
                // which for month-to-month is five years minus a day after the start.
                Agreement.RenewalStartDateTime = StartDate.Value.Value;
                Agreement.RenewalEndDateTime = GetActualEndDate();

                // The OSA entry is looked up by the selected product type. With no matching key,
                // FirstOrDefault yields a default pair whose Value is null; with no dictionary,
                // the whole expression is null.
                var navigationParameters = new NavigationParameters
                {
                    { "action", Action },
                    { "agreement", Agreement },
                    { "orderId", orderId },
                    { "contact", Contact },
                    { "selectedUser", SelectedUser },
                    { "breOsaConfigurationMetadata", ProductOsaConfigurations?.FirstOrDefault(x => x.Key == SelectedInventory.ProductTypeId).Value },
                };

                await NavigationService.ReplaceCurrentPageAsync<PreviewAgreementViewModel>(navigationParameters, animated: false).ConfigureAwait(false);
            }
            catch (TaskCanceledException canceledException)
            {
                await TelemetryService.TrackError(canceledException);
                // The timeout dialog appears only while the user is still on this page, so a
                // timeout after navigating away is logged but not shown.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), timeoutMessage, Translator.Translate("Ok")).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // This specific service message is shown verbatim. Any other failure, including a
                // FormatException from parsing booking or sale ids in CreateOrder, shows the
                // generic errorMessage.
                if (ex.Message.Contains("There is no inventory info for inventoryId"))
                {
                    await TelemetryService.TrackError(ex);
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), ex.Message, Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), errorMessage, Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hook awaited before the order is saved when the action is Move; it does nothing here.
        /// </summary>
        protected virtual async Task ShowMoveInitiationWarningDialog()
        {
        }

        /// <summary>
        /// Stops all-inclusive from being switched off once on. A change from true to false or null
        /// is reverted by writing the old value back into the event args, and a warning is shown
        /// without awaiting so the handler stays synchronous. Changes starting from null or false
        /// pass through.
        /// </summary>
        protected void OnIsAllInclusiveValueChanging(object sender, ValueChangingEventArgs<bool?> e)
        {
            if (e.OldValue.GetValueOrDefault() && !e.NewValue.GetValueOrDefault())
            {
                e.NewValue = e.OldValue;
                DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("AllInclusiveWarningMessage"), Translator.Translate("Ok"));
            }
        }

        /// <summary>
        /// The value before the toggle becomes InitialIsMonthToMonth, the baseline the first price
        /// request compares against. The end date is then locked or unlocked, and pricing may
        /// follow through SetEndDate.
        /// </summary>
        protected void OnIsMonthToMonthValueChanged(object sender, ValueChangedEventArgs<bool?> e)
        {
            var newValue = e.NewValue.GetValueOrDefault();
            InitialIsMonthToMonth = e.OldValue.GetValueOrDefault();

            ContinueCommand?.ChangeCanExecute();

            SetEndDate(newValue, true);
        }

        /// <summary>
        /// Copies the metadata into bindable properties. LocationOffers, Inventory and
        /// IsAllInclusive are set before InitializeSelectedInventory because the SelectedInventory
        /// setter reads IsAllInclusive.IsVisible and LocationOffers to compute availability. With
        /// null metadata nothing is set and _isInitialized stays false, so a later arrival with
        /// metadata can still initialize.
        /// </summary>
        protected virtual async Task InitializeAsync(T breMetadata)
        {
            if (breMetadata != null)
            {
                LocationOffers = breMetadata.LocationOffers;
                Agreement?.UpdateFromBusinessRuleEngine(breMetadata.Agreement);
                IsCentrallyRenewed = breMetadata.IsCentrallyRenewed;
                StartDate = breMetadata.StartDate?.ToValidatableProperty(ADateTimeFormatSource);
                EndDate = breMetadata.EndDate?.ToValidatableProperty(ADateTimeFormatSource);
                IsMonthToMonth = breMetadata.IsMonthToMonth;
                Inventory = breMetadata.Inventory;
                IsAllInclusive = breMetadata.IsAllInclusive;

                // Selected inventory and user prefer what the loaded Order holds and fall back to
                // the agreement and the signed-in user.
                InitializeSelectedInventory(Agreement, Order);
                InitializeSelectedUser(ManagerService.User, Order);

                // Assigned through the setters, which wire IsValidChanged for each price and for
                // the occupant count.
                RenewalPrice = breMetadata.RenewalPrice?.ToValidatableProperty();
                OverridePrice = breMetadata.OverridePrice?.ToValidatableProperty();
                NumberOfOccupants = breMetadata.NumberOfOccupants?.ToValidatableProperty();
                CommissionTerms = breMetadata.CommissionTerms;
                _comissionTermsCurrency = breMetadata.CommissionTermsCurrencyInfo?.Currency;
                if (breMetadata.CommissionTermsCurrencyInfo != null)
                {
                    _commissionTermsCurrencyNumberOfDecimals = breMetadata.CommissionTermsCurrencyInfo.NumberOfDecimals;
                }

                // The list price defaults to 0 when the metadata carries none; CreateOrder sends
                // it as ListPrice.
                RenewalListPrice = breMetadata.RenewalListPrice?.CurrentValue ?? 0;

                ProductOsaConfigurations = breMetadata.ProductOsaConfigurations;

                _isInitialized = true;
            }
        }

        /// <summary>
        /// Pricing needs a valid start date, a valid end date unless month-to-month is on, and
        /// valid override and renewal prices. Any of these properties being null counts as invalid.
        /// </summary>
        protected override bool Validate()
        {
            return StartDate?.Validate() == true
                   && ValidateEndDate()
                   && OverridePrice?.Validate() == true
                   && RenewalPrice?.Validate() == true;
        }

        /// <summary>
        /// With no commission terms, the command does nothing. Otherwise the dialog gets the
        /// current terms, which CalculateRenewalPrice replaces after each successful call.
        /// </summary>
        protected void ExecuteShowTermTierPricesCommand()
        {
            if (CommissionTerms == null)
            {
                return;
            }

            var dialogViewModel = new TermTierPricesDialogViewModel(CommissionTerms, _comissionTermsCurrency, _commissionTermsCurrencyNumberOfDecimals);
            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblTermTierPrices"), dialogViewModel);
        }

        /// <summary>
        /// Choosing an inventory needs a start date and an actual end date, so month-to-month
        /// agreements pass the five-year end from GetActualEndDate. Product types 1000 and 4000 are
        /// offered. A picked inventory updates availability through the setter, fixes or frees the
        /// occupant count, then reprices with only the inventory field refreshed.
        /// </summary>
        protected async Task ExecuteNavigateToSelectInventoryPageCommandAsync()
        {
            if (!StartDate.Value.HasValue || !GetActualEndDate().HasValue)
            {
                return;
            }

            var selectedInventory = await NavigationService.NavigateToInventorySelectionPageAsync(Agreement, Contact, new int[] { 1000, 4000 }, StartDate.Value.Value, GetActualEndDate().Value).ConfigureAwait(false);
            if (selectedInventory != null)
            {
                SelectedInventory = selectedInventory;

                SetNumberOfOccupants(SelectedInventory);

                await CalculateRenewalPrice(nameof(SelectedInventory)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// When month-to-month is on, the check short-circuits and a cleared end date is valid.
        /// Otherwise the end date's own rules decide, and a null EndDate fails.
        /// </summary>
        protected bool ValidateEndDate()
        {
            return (IsMonthToMonth?.CurrentValue.HasValue == true
                    && IsMonthToMonth.CurrentValue.Value)
                   || EndDate?.Validate() == true;
        }

        /// <summary>
        /// Month-to-month shows the flag's display name instead of a date. Otherwise the date is
        /// formatted with ADateTimeFormatSource, or null is returned when no date is given.
        /// </summary>
        protected string GetEndDateDescription(bool isMonthToMonth, DateTime? endDate)
        {
            return isMonthToMonth
                ? IsMonthToMonth.DisplayName
                : endDate?.ToString(ADateTimeFormatSource.GetFormat());
        }

        /// <summary>
        /// Month-to-month locks the end date and skips its validation. An existing end date is
        /// cleared through EndDate.Value, which OnEndDateValueChanged is subscribed to. When there
        /// is nothing to clear and the caller asks for it, pricing starts directly with callerName
        /// IsMonthToMonth, without being awaited. Turning the flag off only unlocks the date.
        /// </summary>
        protected void SetEndDate(bool isMonthToMonth, bool shouldCalculatePriceWhenEndDateIsNotChanged)
        {
            if (isMonthToMonth)
            {
                EndDate.Rules.IsEditable = false;
                EndDate.BypassValidation = true;
                if (EndDate?.Value.HasValue == true)
                {
                    EndDate.Value = null;
                }
                else if (shouldCalculatePriceWhenEndDateIsNotChanged)
                {
                    CalculateRenewalPrice(nameof(IsMonthToMonth)).ConfigureAwait(false);
                }
            }
            else
            {
                EndDate.Rules.IsEditable = true;
                EndDate.BypassValidation = false;
            }
        }

        /// <summary>
        /// Month-to-month agreements get a notional end five years after the start, minus one day.
        /// For example, a start on the 1st of a month ends on the last day of the previous month
        /// five years on. Otherwise the entered end date is returned, possibly null.
        /// </summary>
        protected virtual DateTime? GetActualEndDate()
        {
            if (IsMonthToMonth?.CurrentValue.HasValue == true
                && IsMonthToMonth.CurrentValue.Value)
            {
                var startDate = StartDate?.Value;
                return startDate?.AddYears(5).AddDays(-1);
            }

            return EndDate?.Value;
        }

        /// <summary>
        /// Product type 4000 fixes one occupant and locks the field. Any other type unlocks it and
        /// restores the value held in its rules, so switching back undoes the forced 1. Both the
        /// inventory and the occupant property must be non-null.
        /// </summary>
        protected void SetNumberOfOccupants(InventorySelection selectedInventory)
        {
            if (selectedInventory.ProductTypeId == 4000)
            {
                NumberOfOccupants.Value = 1;
                NumberOfOccupants.Rules.IsEditable = false;
            }
            else
            {
                NumberOfOccupants.Rules.IsEditable = true;
                NumberOfOccupants.Value = NumberOfOccupants.Rules.CurrentValue;
            }
        }

        /// <summary>
        /// Term length in months, to one decimal, rounded to even at midpoints. Same month: day
        /// difference over that month's length, e.g. day 10 to day 20 of a 30-day month gives 10/30
        /// = 0.33, so 0.3. Otherwise: whole months between, minus one, plus the rest of the start
        /// month and the elapsed share of the end month. Day 10 of a 30-day month to day 31 of a
        /// 31-day month three months later gives 2 + 20/30 + 31/31 = 3.67, so 3.7.
        /// </summary>
        protected decimal CalculateContractTermLength(DateTime startDate, DateTime endDate)
        {
            var daysInStartMonth = DateTime.DaysInMonth(startDate.Year, startDate.Month);
            if (startDate.Year == endDate.Year && startDate.Month == endDate.Month)
            {
                // decimal.Parse of the day count only turns it into a decimal, so the division is
                // not integer division.
                return Math.Round((endDate.Day - startDate.Day) / decimal.Parse(daysInStartMonth.ToString()), 1);
            }
            else
            {
                var monthDiff = endDate.Month - startDate.Month + (12 * (endDate.Year - startDate.Year)) - 1;
                var daysInEndMonth = DateTime.DaysInMonth(endDate.Year, endDate.Month);
                var startFractionalDays = (daysInStartMonth - startDate.Day) / decimal.Parse(daysInStartMonth.ToString());
                var endFractionalDays = endDate.Day / decimal.Parse(daysInEndMonth.ToString());
                return Math.Round(monthDiff + startFractionalDays + endFractionalDays, 1);
            }
        }

        /// <summary>
        /// Notice period from the term in days, with month lengths measured from the start date.
        /// More than three months' worth gives 3 months, and more than two gives 2, so exactly
        /// three months falls to 2. Shorter terms of at least 7 days get ceil(days / 7) - 1 in day
        /// units, e.g. 20 days gives ceil(2.86) - 1 = 2 and 7 days gives 0. Under 7 days gives 0.
        /// </summary>
        protected NoticePeriodDto CalculateNoticePeriod(DateTime startDate, DateTime endDate)
        {
            double contractTermInDays = (endDate - startDate).TotalDays;

            double twoMonthsPeriodInDays = (startDate.AddMonths(2) - startDate).TotalDays;
            double threeMonthsPeriodInDays = (startDate.AddMonths(3) - startDate).TotalDays;

            if (contractTermInDays > threeMonthsPeriodInDays)
            {
                return new NoticePeriodDto
                {
                    Quantity = 3,
                    NoticePeriodUnitId = (int)AgreementUnit.Month,
                };
            }

            if (contractTermInDays > twoMonthsPeriodInDays)
            {
                return new NoticePeriodDto
                {
                    Quantity = 2,
                    NoticePeriodUnitId = (int)AgreementUnit.Month,
                };
            }

            return new NoticePeriodDto
            {
                Quantity = contractTermInDays >= 7 ? (int)Math.Abs(Math.Ceiling(contractTermInDays / 7) - 1) : 0,
                NoticePeriodUnitId = (int)AgreementUnit.Day,
            };
        }

        /// <summary>
        /// Reprices after the change named by callerName. Overlapping calls and an invalid form
        /// return at once. The first request is built from current values and the Initial*
        /// baselines; later ones clone the last successful request and refresh only the caller's
        /// field. Unchanged requests skip the server, and every early return still passes through
        /// finally. On success, both prices take the returned renewal price and the minimum becomes
        /// the override's floor. On failure, the caller's field is rolled back and an error is
        /// shown.
        /// </summary>
        protected virtual async Task CalculateRenewalPrice(string callerName)
        {
            AgreementPriceRequest agreementPriceRequest = null;

            if (IsAgreementPriceCalculating)
            {
                return;
            }

            try
            {
                if (!Validate())
                {
                    return;
                }

                await SetIsBusy(true).ConfigureAwait(false);
                IsAgreementPriceCalculating = true;

                agreementPriceRequest = LastAgreementPriceRequest == null
                                            ? CreateNewAgreementPriceRequest()
                                            : CreateAgreementPriceRequestFromPreviousRequest(callerName);

                // Returning here leaves LastAgreementPriceRequest unchanged.
                if (!AnyChange(agreementPriceRequest))
                {
                    return;
                }

                var agreementPriceResponseDto = await ManagerService.CalculateAgreementPrice(agreementPriceRequest.ToDto()).ConfigureAwait(false);
                // A null response or any error text becomes an exception, so the catch below rolls
                // back the change.
                if (agreementPriceResponseDto == null || !string.IsNullOrEmpty(agreementPriceResponseDto.ErrorMessage))
                {
                    throw new Exception("Error occurred during price calculation.");
                }

                var agreementPriceResponse = AgreementPriceResponse.FromDto(agreementPriceResponseDto);
                if (agreementPriceResponse != null)
                {
                    ((BreDecimalFieldProperty)OverridePrice.Rules).MinValue = agreementPriceResponse.MinimumPrice;

                    // The override's minimum check is the MoreOrEqualThan compare rule. Its
                    // threshold moves to the new minimum, so an override below it fails with the
                    // out-of-policy message.
                    var minimumPriceRule = OverridePrice.Validations.FirstOrDefault(x => x is CompareToValidationRule<decimal?> val && val.Operation == Operation.MoreOrEqualThan) as CompareToValidationRule<decimal?>;
                    if (minimumPriceRule != null)
                    {
                        minimumPriceRule.ValueToCompare = agreementPriceResponse.MinimumPrice;
                        minimumPriceRule.ValidationMessage = Translator.Translate("OutOfPolicyErrorMessage");
                    }

                    // Both prices start equal to the server's renewal price; the user may then
                    // edit the override, subject to the minimum set above.
                    RenewalPrice.Value = agreementPriceResponse.RenewalPrice;
                    OverridePrice.Value = agreementPriceResponse.RenewalPrice;
                    CommissionTerms = agreementPriceResponse.CommissionTerms;

                    PricingLogId = agreementPriceResponseDto.PricingLogId;
                    // Stored only after success, so the next request's Previous* values are the
                    // last priced state.
                    LastAgreementPriceRequest = agreementPriceRequest;
                }
            }
            catch (Exception ex)
            {
                // The calculating flag is still set while this runs, so any repricing that
                // restoring the values triggers returns at once instead of starting another call.
                ResetToPreviousValues(agreementPriceRequest, callerName);

                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CalculateRenewalPriceError"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                IsAgreementPriceCalculating = false;
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// True when any priced input differs from its Previous* counterpart. Inventory is compared
        /// with Equals and the rest by value. Other request fields, such as account or contact, are
        /// not compared.
        /// </summary>
        protected bool AnyChange(AgreementPriceRequest request)
        {
            if (request.PreviousStartDate != request.StartDate
                || request.PreviousEndDate != request.EndDate
                || !request.PreviousInventory.Equals(request.Inventory)
                || request.PreviousLocationNumber != request.LocationNumber
                || request.PreviousIsMonthToMonth != request.IsMonthToMonth
                || request.PreviousIsAllInclusive != request.IsAllInclusive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clones the last request and moves its current values into Previous*, so the clone starts
        /// out unchanged and AnyChange sees only what the caller updates afterwards.
        /// </summary>
        protected virtual AgreementPriceRequest PrepareAgreementPriceRequestFromPreviousRequest(AgreementPriceRequest request)
        {
            var newRequest = (AgreementPriceRequest)request.Clone();

            newRequest.PreviousStartDate = newRequest.StartDate;
            newRequest.PreviousEndDate = newRequest.EndDate;
            newRequest.PreviousInventory = newRequest.Inventory;
            newRequest.PreviousLocationNumber = newRequest.LocationNumber;
            newRequest.PreviousIsMonthToMonth = newRequest.IsMonthToMonth;
            newRequest.PreviousIsAllInclusive = newRequest.IsAllInclusive;

            return newRequest;
        }

        /// <summary>
        /// With no priced request there is nothing to compare, so the order passes. Otherwise the
        /// order must carry options, an inventory instance and a product. Its dates, flags, product
        /// type and first inventory instance must match the last priced request, and any mismatch
        /// makes CreateOrUpdateOrder return an empty id.
        /// </summary>
        protected bool ValidateOrder(OrderDto order, AgreementPriceRequest agreementPriceRequest)
        {
            if (agreementPriceRequest == null)
            {
                return true;
            }

            var orderOptions = order?.Options;
            var inventoryInstance = order?.InventoryInstances?.FirstOrDefault();
            var product = order?.Products?.FirstOrDefault();

            if (order == null ||
                orderOptions == null ||
                inventoryInstance == null ||
                product == null)
            {
                return false;
            }

            if (order.StartDate != agreementPriceRequest.StartDate ||
                order.AgreementEndDate != agreementPriceRequest.EndDate ||
                orderOptions.IsMonthToMonth != agreementPriceRequest.IsMonthToMonth ||
                orderOptions.IsAllInclusive != agreementPriceRequest.IsAllInclusive ||
                product.ProductTypeId != agreementPriceRequest.Inventory.ProductTypeId ||
                inventoryInstance.InventoryId != agreementPriceRequest.Inventory.InventoryId ||
                inventoryInstance.ProductId != agreementPriceRequest.Inventory.ProductTypeId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new order from the form. EndDate is the day before the agreement's renewal end.
        /// AgreementEndDate is the actual end, used for the notice period, the term length and the
        /// single price step. Agreement.RenewalEndDateTime must be set, or reading its Value
        /// throws.
        /// </summary>
        protected virtual OrderDto CreateOrder()
        {
            var order = new OrderDto
            {
                AccountId = Context?.SelectedAccount?.Id,
                ContactId = Contact?.Id,
                StartDate = StartDate.Value.Value,
                EndDate = Agreement.RenewalEndDateTime.Value.AddDays(-1),
                AgreementEndDate = GetActualEndDate().Value,
            };

            order.NoticePeriod = CalculateNoticePeriod(order.StartDate, order.AgreementEndDate);
            order.ContractTerm = CalculateContractTermLength(order.StartDate, order.AgreementEndDate);
            order.PreviousReferenceNumber = Agreement.OpportunityId;
            order.ProductGroupId = 1;
            order.OrderOverrideTypeId = 0;
            order.AgreementStatusId = 1;
            order.OrderStatusId = 1;
            order.OrderProcessTypeId = 2;
            order.Products = new List<ProductDto>
            {
                new ProductDto
                {
                    LocationNumber = Agreement.LocationNumber,
                    ProductTypeId = SelectedInventory.ProductTypeId,
                }
            };
            order.Options = new OptionsDto
            {
                CreateOrderActivity = true,
                IsAllInclusive = IsAllInclusive.CurrentValue.GetValueOrDefault(),
                IsMonthToMonth = IsMonthToMonth.CurrentValue.GetValueOrDefault(),
                IsManualRenewal = true,
            };
            order.PreviousInventoryInstances = new List<PreviousInventoryInfoDto>();
            // Each related agreement adds a link to a previous instance. A non-numeric sale or
            // booking id makes int.Parse throw, which ExecuteConfirmCommandAsync reports as a
            // generic error.
            if (RelatedAgreements != null)
            {
                foreach (var relatedAgreement in RelatedAgreements)
                {
                    var previousInventoryInstance = new PreviousInventoryInfoDto
                    {
                        SaleId = int.Parse(relatedAgreement.SaleId),
                        InventorySaleId = int.Parse(relatedAgreement.BookingId),
                    };

                    order.PreviousInventoryInstances.Add(previousInventoryInstance);
                }
            }

            // One inventory instance links the current booking to the new inventory. Price and
            // OverridePrice are the override, and ProposedPrice is the server's renewal price.
            order.InventoryInstances = new List<InventoryInstanceDto>
            {
                new InventoryInstanceDto
                {
                    PricingLogId = PricingLogId,
                    PreviousInventorySaleId = int.Parse(Agreement.BookingId),
                    PreviousSaleId = int.Parse(Agreement.SaleId),
                    PreviousInventoryId = Agreement.InventoryId,
                    PreviousProductId = Agreement.ProductTypeId,
                    PreviousNumberOfDelegates = Agreement.NumberOfOccupants,
                    InventoryId = SelectedInventory.InventoryId,
                    ProductId = SelectedInventory.ProductTypeId,
                    NumberOfDelegates = NumberOfOccupants.Value.Value,
                    OverridePrice = OverridePrice.Value.Value,
                    ProposedPrice = RenewalPrice.Value.Value,
                    Price = OverridePrice.Value.Value,
                    ListPrice = RenewalListPrice,
                    PriceSteps = new List<PriceStepDto>
                    {
                        new PriceStepDto
                        {
                            StartDate = order.StartDate,
                            EndDate = order.AgreementEndDate,
                            Amount = OverridePrice.Value.Value,
                        },
                    },
                },
            };
            // With a single instance, the contract list price equals the override price.
            order.ContractListPrice = order.InventoryInstances.Sum(x => x.OverridePrice);
            // Employee fields are added only when a user is selected.
            SetSelectedUser(SelectedUser, order);

            order.AddUpdateExtendedData("RenewalCommandName", "CreateOrder");

            return order;
        }

        /// <summary>
        /// Updates the loaded Order in place with the same form values CreateOrder uses. Only the
        /// instance whose PreviousInventorySaleId matches this agreement's booking id is changed;
        /// if none matches, instance fields stay as loaded. Options are replaced wholesale, and
        /// Products must hold at least one entry.
        /// </summary>
        protected virtual void UpdateOrder()
        {
            Order.AgreementStatusId = 1;
            Order.StartDate = StartDate.Value.Value;
            Order.AgreementEndDate = GetActualEndDate().Value;

            Order.NoticePeriod = CalculateNoticePeriod(Order.StartDate, Order.AgreementEndDate);
            Order.ContractTerm = CalculateContractTermLength(Order.StartDate, Order.AgreementEndDate);

            Order.Products.First().ProductTypeId = SelectedInventory.ProductTypeId;
            Order.Options = new OptionsDto
            {
                CreateOrderActivity = true,
                IsAllInclusive = IsAllInclusive?.CurrentValue ?? false,
                IsMonthToMonth = IsMonthToMonth?.CurrentValue ?? false,
                IsManualRenewal = true,
            };

            var inventoryInstance = Order.InventoryInstances.FirstOrDefault(x => x.PreviousInventorySaleId == int.Parse(Agreement.BookingId));
            if (inventoryInstance != null)
            {
                // A PricingLogId of 0 means no price call succeeded on this page, so the order
                // keeps the log id it was loaded with.
                if (PricingLogId > 0)
                {
                    inventoryInstance.PricingLogId = PricingLogId;
                }

                inventoryInstance.InventoryId = SelectedInventory.InventoryId;
                inventoryInstance.ProductId = SelectedInventory.ProductTypeId;
                inventoryInstance.NumberOfDelegates = NumberOfOccupants.Value.Value;
                inventoryInstance.OverridePrice = OverridePrice.Value.Value;
                inventoryInstance.Price = OverridePrice.Value.Value;
                inventoryInstance.ProposedPrice = RenewalPrice.Value.Value;
                inventoryInstance.PriceSteps = null;
                inventoryInstance.PriceSteps = new List<PriceStepDto>
                {
                    new PriceStepDto
                    {
                        StartDate = Order.StartDate,
                        EndDate = Order.AgreementEndDate,
                        Amount = OverridePrice.Value.Value,
                    },
                };
            }

            // Summed over every instance in the order, not just the one updated above.
            Order.ContractListPrice = Order.InventoryInstances.Sum(x => x.OverridePrice);

            SetSelectedUser(SelectedUser, Order);

            Order.AddUpdateExtendedData("RenewalCommandName", "UpdateOrder");
        }

        /// <summary>
        /// Sets up journey rules and handlers once the properties exist. The end date must be a
        /// month's last day, the minimum-price message is set, the end date is locked or unlocked
        /// without pricing, and change handlers are wired. It then snapshots the Initial*
        /// baselines. EndDate, IsMonthToMonth and IsAllInclusive must be non-null here.
        /// </summary>
        protected void InitializeSpecificJourneyData()
        {
            EndDate?.AddRule(new LastDayOfTheMonthValidationRule<DateTime?> { ValidationMessage = Translator.Translate("EndDateLastDayErrorMessage") });
            var minimumPriceRule = OverridePrice?.Validations.FirstOrDefault(x => x is CompareToValidationRule<decimal?> val && val.Operation == Operation.MoreOrEqualThan) as CompareToValidationRule<decimal?>;
            if (minimumPriceRule != null)
            {
                minimumPriceRule.ValidationMessage = Translator.Translate("OutOfPolicyErrorMessage");
            }

            var canSetIsMonthToMonth = IsMonthToMonth?.CurrentValue;
            // Passing false means no pricing at setup, even when month-to-month is on and there is
            // no end date.
            SetEndDate(canSetIsMonthToMonth.GetValueOrDefault(), false);

            EndDate.ValueChanged += async (object sender, DateTime? endDate) => await OnEndDateValueChanged(endDate).ConfigureAwait(false);
            IsMonthToMonth.ValueChanged += OnIsMonthToMonthValueChanged;
            IsAllInclusive.ValueChanging += OnIsAllInclusiveValueChanging;
            IsAllInclusive.ValueChanged += async (object sender, ValueChangedEventArgs<bool?> e) => await CalculateRenewalPrice(nameof(IsAllInclusive)).ConfigureAwait(false);

            // The baseline end date prefers the entered date and falls back to the agreement's
            // renewal end; with neither, it keeps its previous value.
            if (EndDate?.Value.HasValue == true)
            {
                InitialEndDate = EndDate.Value.Value;
            }
            else if (Agreement?.RenewalEndDateTime.HasValue == true)
            {
                InitialEndDate = Agreement.RenewalEndDateTime.Value;
            }

            if (IsMonthToMonth?.CurrentValue.HasValue == true)
            {
                InitialIsMonthToMonth = IsMonthToMonth.CurrentValue.Value;
            }

            InitialInventory = SelectedInventory;

            if (IsAllInclusive?.CurrentValue.HasValue == true)
            {
                InitialIsAllInclusive = IsAllInclusive.CurrentValue.Value;
            }
        }

        /// <summary>
        /// All-inclusive is available when any location offer matches the selected product type and
        /// is both a renewal offer and all-inclusive.
        /// </summary>
        protected virtual bool CheckIsAllInclusiveAvailable()
        {
            return LocationOffers.Any(offer => offer.ProductTypeId == SelectedInventory.ProductTypeId
                    && offer.SaleTypeRenewal
                    && offer.IsAllInclusive);
        }

        /// <summary>
        /// While the all-inclusive toggle is hidden, availability keeps its current value. With no
        /// offers, it is false.
        /// </summary>
        private void UpdateIsAllInclusiveAvailable()
        {
            if (!IsAllInclusive.IsVisible)
            {
                return;
            }

            if (LocationOffers == null)
            {
                IsAllInclusiveAvailable = false;
            }
            else
            {
                IsAllInclusiveAvailable = CheckIsAllInclusiveAvailable();
            }
        }

        /// <summary>
        /// A null user leaves the order untouched, and a non-numeric Id keeps the order's current
        /// InternalUserId. The email list is replaced with this user's address. The name and active
        /// flag go into extended data under the keys InitializeSelectedUser reads back.
        /// </summary>
        private void SetSelectedUser(SelectUserItem selectedUser, OrderDto orderRequest)
        {
            if (selectedUser == null)
            {
                return;
            }

            if (int.TryParse(selectedUser.Id, out var id))
            {
                orderRequest.InternalUserId = id;
            }

            orderRequest.InternalEmails = new List<string> { selectedUser.EmailAddress };

            orderRequest.AddUpdateExtendedData("EmployeeName", $"{selectedUser.FirstName} {selectedUser.LastName}");
            orderRequest.AddUpdateExtendedData("EmployeeFirstName", selectedUser.FirstName);
            orderRequest.AddUpdateExtendedData("EmployeeLastName", selectedUser.LastName);
            orderRequest.AddUpdateExtendedData("IsEmployeeActive", selectedUser.IsActive.ToString());
        }

        /// <summary>
        /// Prefers the order's first inventory instance and labels its product by id. Otherwise it
        /// copies the agreement's inventory, using 0 for missing ids. With neither an agreement nor
        /// an order, SelectedInventory is left as is.
        /// </summary>
        private void InitializeSelectedInventory(Agreement agreement, OrderDto order)
        {
            if (agreement == null && order == null)
            {
                return;
            }

            var inventoryInstance = order?.InventoryInstances?.FirstOrDefault();
            if (inventoryInstance != null)
            {
                var productTypeDescripton = inventoryInstance.ProductId == 1000 ? "Long Term Office" : "Workstation";

                SelectedInventory = new InventorySelection
                {
                    InventoryId = inventoryInstance.InventoryId,
                    InventoryName = inventoryInstance.InventoryName,
                    ProductTypeId = inventoryInstance.ProductId,
                    ProductTypeDescripton = productTypeDescripton,
                };
            }
            else
            {
                SelectedInventory = new InventorySelection
                {
                    InventoryId = agreement?.InventoryId ?? 0,
                    InventoryName = agreement?.InventoryDescription,
                    ProductTypeId = agreement?.ProductTypeId ?? 0,
                    ProductTypeDescripton = agreement?.ProductTypeName,
                };
            }
        }

        /// <summary>
        /// With no loaded Order, the signed-in user is preselected. Otherwise the user is rebuilt
        /// from the order's first internal email, its InternalUserId and the extended data
        /// SetSelectedUser writes. An IsEmployeeActive value that is missing or not a boolean gives
        /// false.
        /// </summary>
        private void InitializeSelectedUser(UserInfo currentUser, OrderDto order)
        {
            if (Order == null)
            {
                SelectedUser = new SelectUserItem
                {
                    Id = currentUser?.EmployeeId,
                    FirstName = currentUser?.FirstName,
                    LastName = currentUser?.LastName,
                    EmailAddress = currentUser?.Email,
                    IsActive = currentUser?.IsActive ?? false,
                };
            }
            else
            {
                SelectedUser = new SelectUserItem();

                if (order.InternalEmails?.Any() == true)
                {
                    SelectedUser.EmailAddress = order.InternalEmails.First();
                }

                SelectedUser.Id = order.InternalUserId.ToString();
                SelectedUser.FirstName = order?.ExtendedData?.FirstOrDefault(o => o.Key == "EmployeeFirstName")?.Value;
                SelectedUser.LastName = order?.ExtendedData?.FirstOrDefault(o => o.Key == "EmployeeLastName")?.Value;
                SelectedUser.IsActive = bool.TryParse(order?.ExtendedData?.FirstOrDefault(o => o.Key == "IsEmployeeActive")?.Value, out var result) && result;
            }
        }

        /// <summary>
        /// Orders without an id are created and others are updated in place. When ValidateOrder
        /// rejects the order, no service call is made and the empty string comes back.
        /// </summary>
        private async Task<string> CreateOrUpdateOrder()
        {
            var orderId = string.Empty;

            if (string.IsNullOrEmpty(Order?.Id))
            {
                var orderRequest = CreateOrder();

                if (ValidateOrder(orderRequest, LastAgreementPriceRequest))
                {
                    orderId = await ManagerService.CreateOrder(orderRequest).ConfigureAwait(false);
                }
            }
            else
            {
                UpdateOrder();

                if (ValidateOrder(Order, LastAgreementPriceRequest))
                {
                    orderId = await ManagerService.UpdateOrder(Order).ConfigureAwait(false);
                }
            }

            return orderId;
        }

        /// <summary>
        /// The first price request sets current values against the Initial* baselines and the start
        /// date's default, so an untouched form yields no change and no server call. StartDate,
        /// IsMonthToMonth, IsAllInclusive and the actual end date must all be set.
        /// </summary>
        private AgreementPriceRequest CreateNewAgreementPriceRequest()
        {
            return new AgreementPriceRequest
            {
                PricingLogId = null,
                AgreementSaleTypeId = (int)AgreementSaleType.Renewal,
                BookingId = Agreement.BookingId,
                PreviousLocationNumber = Agreement.LocationNumber,
                LocationNumber = Agreement.LocationNumber,
                AccountId = Context?.SelectedAccount?.Id,
                ContactId = Contact?.Id,
                PreviousStartDate = StartDate.Rules.DefaultValue.Value,
                StartDate = StartDate.Value.Value,
                PreviousInventory = InitialInventory,
                Inventory = SelectedInventory,
                PreviousIsMonthToMonth = InitialIsMonthToMonth,
                IsMonthToMonth = IsMonthToMonth.CurrentValue.GetValueOrDefault(),
                PreviousIsAllInclusive = InitialIsAllInclusive,
                IsAllInclusive = IsAllInclusive.CurrentValue.GetValueOrDefault(),
                PreviousEndDate = InitialEndDate,
                EndDate = GetActualEndDate().Value,
            };
        }

        /// <summary>
        /// The clone gets the latest pricing log id and only the caller's field. EndDate and
        /// IsMonthToMonth refresh the end date and the flag together, since changing one can change
        /// the other. Any other caller name leaves the clone equal to its previous values, so
        /// AnyChange reports nothing.
        /// </summary>
        private AgreementPriceRequest CreateAgreementPriceRequestFromPreviousRequest(string callerName)
        {
            var newRequest = PrepareAgreementPriceRequestFromPreviousRequest(LastAgreementPriceRequest);

            newRequest.PricingLogId = PricingLogId;

            if (callerName == nameof(EndDate)
                || callerName == nameof(IsMonthToMonth))
            {
                newRequest.EndDate = GetActualEndDate().Value;
                newRequest.IsMonthToMonth = IsMonthToMonth.CurrentValue.GetValueOrDefault();
            }
            else if (callerName == nameof(SelectedInventory))
            {
                newRequest.Inventory = SelectedInventory;
            }
            else if (callerName == nameof(IsAllInclusive))
            {
                newRequest.IsAllInclusive = IsAllInclusive.CurrentValue.GetValueOrDefault();
            }

            return newRequest;
        }

        /// <summary>
        /// Rolls back only the fields the failed call priced, using the request's Previous* side.
        /// With no request built yet, nothing is restored.
        /// </summary>
        private void ResetToPreviousValues(AgreementPriceRequest agreementPriceRequest, string callerName)
        {
            if (agreementPriceRequest == null)
            {
                return;
            }

            if (callerName == nameof(EndDate)
                || callerName == nameof(IsMonthToMonth))
            {
                EndDate.Value = agreementPriceRequest.PreviousEndDate;
                IsMonthToMonth.CurrentValue = agreementPriceRequest.PreviousIsMonthToMonth;
            }
            else if (callerName == nameof(SelectedInventory))
            {
                SelectedInventory = agreementPriceRequest.PreviousInventory;
            }
            else if (callerName == nameof(IsAllInclusive))
            {
                IsAllInclusive.CurrentValue = agreementPriceRequest.PreviousIsAllInclusive;
            }
        }

        /// <summary>
        /// Explains to the user why all-inclusive cannot be chosen, through an informational
        /// dialog.
        /// </summary>
        private async Task ExecuteAllInclusiveNotAvailableInfoCommand()
        {
            await DialogService.DisplayMessage(
                Translator.Translate("InfoLabel"),
                Translator.Translate("AllInclusiveIsNotSupported"),
                Translator.Translate("Ok"));
        }
    }
}
