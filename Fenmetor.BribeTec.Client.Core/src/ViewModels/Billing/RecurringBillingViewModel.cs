/*
 * Drives the screen for adding or editing a recurring billing item. When the screen is navigated
 * to, it stores any passed sale item, returns to the category screen if no account is selected,
 * and then starts business rule loading. LoadMetadataBusinessRules reads the metadata service's
 * business rules and copies their flags and ids onto the view model. It then builds the date,
 * quantity, price and notes fields through BusinessRuleFieldFactory and wires their change events
 * to refresh ContinueCommand, recompute totals or re-check service discounts. IsInitialized and
 * SelectedBooking are shared state that stop the fields being rebuilt when the selected booking
 * has not changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Billing item editor whose Category is fixed to Recurring and whose telemetry ids and email
    /// confirmation text are the recurring ones.
    /// </summary>
    public class RecurringBillingViewModel : BaseBillingItemViewModel
    {
        public RecurringBillingViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            ITranslator translator,
            IApiService localService,
            IApiService managerService,
            IBilingMetadataService bilingMetadataService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService) : base(
            navigationService,
            navigationStore,
            translator,
            managerService,
            bilingMetadataService,
            dialogService,
            configuration,
            formatSourceFactory,
            telemetryService)
        {
            Category = CategoryType.Recurring;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.EditRecurringBillingItem;

        public override TelemetryEventId AddEmailDialogTelemetryEventId => TelemetryEventId.RecurringSubmittedActionEmailDialogShown;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.EditRecurringSale;

        /// <summary>
        /// Translation key specific to recurring items, used instead of the base confirmation text.
        /// </summary>
        protected override string EmailConfirmationMessage => Translator.Translate("EmailConfirmationMessageRecurring");

        /// <summary>
        /// Rebuilds all editable fields from BusinessRulesMetadata and wires their events; returns
        /// early when there is no metadata or the selected booking is unchanged.
        /// </summary>
        public override async Task LoadMetadataBusinessRules()
        {
            // A null service or null metadata ends the load with every field left as it was.
            var metadata = BilingMetadataService?.BusinessRulesMetadata;

            if (metadata == null)
            {
                return;
            }

            // First related booking flagged IsSelected; null when the list is null or none is
            // flagged.
            var selectedBooking = metadata.RelatedBookings?.FirstOrDefault(x => x.IsSelected);

            // Both sides null compare equal, so a repeated load with no selected booking also
            // returns here once initialized.
            if (IsInitialized && SelectedBooking?.InventorySaleId == selectedBooking?.InventorySaleId)
            {
                return;
            }

            Title = metadata.AddNewSaleFlag ? Translator.Translate("AddSerivceOrProductTitle") : Translator.Translate("EditBillingItemTitle");

            SetAddSale(metadata.AddNewSaleFlag);
            IsDirectBooking = metadata.IsDirectSale;
            IsShortBooking = metadata.IsShortStay;
            IsReccuring = metadata.Recurring;
            PriceVersion = metadata.PriceVersion;
            PriceId = metadata.PriceId;
            ServiceId = metadata.ServiceId;
            Description = metadata.Description;
            ProductDescription = metadata.ProductDescription;
            CategoryId = metadata.CategoryId;
            ServiceVersion = metadata.ServiceVersion;

            SelectedBooking = selectedBooking;

            LastBilledDate = BusinessRuleFieldFactory.CreateLastBilledDateField(metadata.LastBilledDate);

            StartDate =
                BusinessRuleFieldFactory.CreateStartDateFieldRecurrent(
                metadata.StartDate, IsDirectBooking, AddSale, metadata.EndDate, SelectedBooking, DateTimeFormatSource);

            // Any start date change refreshes Continue and re-checks the discount with the current
            // start and end values.
            StartDate.ValueChanged += (_, __) => 
            {
                ContinueCommand?.ChangeCanExecute();
                CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, EndDate.Value,false);
            };

            // The factory may return null, in which case only the read-only end date field is ever
            // shown.
            _enabledEndDate =
                BusinessRuleFieldFactory.CreateEndDateFieldRecurrent(
                    metadata.EndDate, IsDirectBooking, AddSale, SelectedBooking, DateTimeFormatSource);

            if (_enabledEndDate != null)
            {
                // Compares against the StartDate field created above, so StartDate must be built
                // before this rule.
                _enabledEndDate
                    ?.AddRule(new DatePairValidationRule(StartDate, '>')
                    {
                        ValidationMessage = "End date should be later than start date"
                    });

                // Any property change on the field, not only its value, refreshes Continue.
                _enabledEndDate.PropertyChanged += (_, __) =>
                {
                    ContinueCommand?.ChangeCanExecute();
                };

                _enabledEndDate.ValueChanged += async (_, __) => {

                    ContinueCommand?.ChangeCanExecute();
                    await CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, EndDate.Value, false);

                };
            }

            // Read-only empty end date shown for month-to-month items or when no editable end date
            // exists.
            _disabledEndDate = new BusinessRuleField<DateTime?>
            {
                IsEditable = false,
                IsVisible = true,
                Value = null
            };

            MonthToMonth = BusinessRuleFieldFactory.CreateMonthToMonthField(metadata.MonthToMonth);

            // Toggling swaps EndDate and clears it: switching month-to-month off gives the
            // editable field with a null value, so the end date must be entered again.
            MonthToMonth.ValueChanged += (_, __) =>
            {
                EndDate = MonthToMonth.Value || _enabledEndDate == null
                    ? _disabledEndDate
                    : _enabledEndDate;

                EndDate.Value = null;

                ContinueCommand?.ChangeCanExecute();
            };

            // Same choice as the toggle handler, made once for the initial state.
            EndDate = MonthToMonth.Value || _enabledEndDate == null
                ? _disabledEndDate
                : _enabledEndDate;

            // The handler is attached to whichever field EndDate holds at this point.
            EndDate.ValueChanged += (_, __) =>
            {
                ContinueCommand?.ChangeCanExecute();
                CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, EndDate.Value,false);
            };

            Quantity = BusinessRuleFieldFactory.CreateQuantityField(metadata.Quantity);

            // Quantity and unit price both schedule a delayed total recalculation, passing the
            // flags (false, true) and (true, false) respectively.
            Quantity.ValueChanged += (_, __) =>
            {
                ContinueCommand?.ChangeCanExecute();
                DelayedTotalCalculation(false, true);
            };

            UnitPrice = BusinessRuleFieldFactory.CreateUnitPriceField(metadata.UnitPrice, FormatPrice, false);

            UnitPrice.ValueChanged += (_, __) =>
            {
                ContinueCommand?.ChangeCanExecute();
                DelayedTotalCalculation(true, false);
            };

            // No change handler is attached, so TotalPrice changes only through the delayed
            // calculation or the factory's value.
            TotalPrice = BusinessRuleFieldFactory.CreateTotalPriceField(metadata.TotalPrice, FormatPrice, false);

            Notes = BusinessRuleFieldFactory.CreateNotesField(metadata.Notes);

            // Set only after every field exists, so the early-return guard applies to later loads.
            IsInitialized = true;

            ContinueCommand?.ChangeCanExecute();

            // Initial total and discount check run once after setup, since no field event has
            // fired yet.
            DelayedTotalCalculation(false, true);

            CheckServiceDiscount(Context?.LocationNumber, Context?.SelectedAccount?.Id, ServiceId.ToString(), StartDate.Value, EndDate.Value,false);


        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // The parameter is optional; when it is absent, the existing SaleItem is kept.
            if (navigationParameters.TryGetValue("saleItem", out SaleItem saleItem))
            {
                SaleItem = saleItem;
            }

            // Without an account id the view navigates back to CategoryViewModel, but the method
            // still continues to business rule loading afterwards.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, true).ConfigureAwait(false);
            }

            HandleLoadBusinessRules();

        }
    }
}
