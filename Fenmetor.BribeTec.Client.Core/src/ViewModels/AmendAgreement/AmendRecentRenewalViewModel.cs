/*
 * Drives the amend-recent-renewal journey on top of the shared amend agreement base view model,
 * using recent-renewal rule metadata. Continue opens a confirmation dialog whose Confirm calls the
 * base ExecuteConfirmCommandAsync with the recent-renewal success, error and timeout texts. That
 * dialog model is built once and reused; only its new terms and selected user are refreshed on
 * later Continue presses. The busy flag gates both Continue and Confirm, so every busy change
 * re-evaluates them. The order the base builds is stamped with recent-renewal ids, and UpdateOrder
 * marks it active with the computed end date before the base update runs.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Xamarin.Forms;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Diagnostics.Events;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class AmendRecentRenewalViewModel : AmendAgreementBaseViewModel<BreAmendRecentRenewalMetadata>
    {
        public AmendRecentRenewalViewModel(INavigationService navigationService,
                                      INavigationStore navigationStore,
                                      IApiService apiManagerService,
                                      IToastMessageHelper toastMessageHelper,
                                      ITranslator translator,
                                      IConfiguration configuration,
                                      IBreMetadataFactory breMetadataFactory,
                                      IFormatSourceFactory formatSourceFactory,
                                      IUsersService usersService,
                                      ITelemetryService telemetryService,
                                      IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, usersService, telemetryService, dialogService)
        {
            Title = Translator.Translate("AmendRecentRenewal");
            Category = CategoryType.Recommendation;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendRecentRenewalJourney;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BookingJourney;

        protected override async Task InitializeAsync(BreAmendRecentRenewalMetadata breMetadata)
        {
            // The base setup from the metadata runs first, so InitializeSpecificJourneyData runs
            // against state the base has already filled in.
            await base.InitializeAsync(breMetadata);
            InitializeSpecificJourneyData();
        }

        /// <summary>
        /// CanExecute is raised once the base busy change completes. The commands are refreshed on
        /// the main thread because the continuation may run on a pool thread.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            // ContinueWith runs whether the base task succeeded or faulted, so the commands are
            // re-evaluated either way. The returned task may complete once the update is posted,
            // before it has actually run.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContinueCommand?.ChangeCanExecute();
                    // The dialog model exists only after the first Continue, so before that only
                    // ContinueCommand is refreshed.
                    if (AmendAgreementConfirmationDialogViewModel?.ConfirmCommand != null)
                    {
                        AmendAgreementConfirmationDialogViewModel.ConfirmCommand.ChangeCanExecute();
                    }
                });
            });
        }

        protected override async Task ExecuteContinueAsync()
        {
            // Lazy creation means From and the commands are set once, on the first Continue, and
            // keep the original terms. To and SelectedUser below are rebuilt on every Continue.
            if (AmendAgreementConfirmationDialogViewModel == null)
            {
                AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel();
                // The three messages are translated when Confirm runs, not here. The `() =>
                // !IsBusy` predicate is what the SetIsBusy override re-evaluates.
                AmendAgreementConfirmationDialogViewModel.ConfirmCommand = new AsyncCommand(() => ExecuteConfirmCommandAsync(Translator.Translate("RecentRenewalSuccessMessage"),
                                                                                                Translator.Translate("RecentRenewalErrorMessage"),
                                                                                                Translator.Translate("RecentRenewalTimeOutMessage")), () => !IsBusy);
                AmendAgreementConfirmationDialogViewModel.ConfirmationMessage = Translator.Translate("LblRenewalPriceMessage");
                // Reads the initial values: inventory display name, the start date rule's current
                // value in the app date format, the end text from the initial month-to-month flag
                // and end date, then the renewal price formatted in its currency.
                AmendAgreementConfirmationDialogViewModel.From = $" {Inventory.DisplayName}, {StartDate.Rules.CurrentValue.Value.ToString(ADateTimeFormatSource.GetFormat())} - " +
                                                                $"{GetEndDateDescription(InitialIsMonthToMonth, InitialEndDate)}, {RenewalPrice.Rules.CurrencyFormattedCurrentValue}";
                AmendAgreementConfirmationDialogViewModel.ExecuteSelectUserCommandAsync = new AsyncCommand(NavigateToUserSelectionPageAsync);
            }
            // Built from the current edits: selected product type and inventory name, the edited
            // start date, the end text from the current month-to-month flag and EndDate?.Value
            // (null when EndDate is null), and the override price formatted with the rules'
            // currency and decimal count.
            AmendAgreementConfirmationDialogViewModel.To = $" {SelectedInventory.ProductTypeDescripton} {SelectedInventory.InventoryName}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - " +
                                                            $"{GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, EndDate?.Value)}, {OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals)}";
            // Copied on each Continue so the dialog shows the latest user picked through the
            // selection command.
            AmendAgreementConfirmationDialogViewModel.SelectedUser = SelectedUser;
            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
        }

        protected override OrderDto CreateOrder()
        {
            var order = base.CreateOrder();
            // Keeps everything the base order sets and overwrites these four ids for the
            // recent-renewal edit.
            order.AgreementSaleTypeId = 4;
            order.SaleTypeId = (int)SalesTypeId.Recent_Renewal_Edit;
            order.OrderOverrideTypeId = (int)OrderOverrideTypeId.Others; 
            order.AgreementSourceId = (int)AgreementSourceId.ReBook;
            return order;
        }

        protected override void UpdateOrder()
        {
            // An order from CreateOrder already has source ReBook and override Others, so this
            // branch changes only an Order whose source is NewBooking.
            if(Order.AgreementSourceId == (int)AgreementSourceId.NewBooking)
            {
                Order.OrderOverrideTypeId = (int)OrderOverrideTypeId.Others; 
            }
            // These values are set before base.UpdateOrder so the base update runs with the active
            // status and actual end date already in place.
            Order.OrderStatusId = (int)OrderStatusCode.Active; 
            Order.AgreementEndDate = GetActualEndDate().Value;
            base.UpdateOrder();
        }
    }
}
