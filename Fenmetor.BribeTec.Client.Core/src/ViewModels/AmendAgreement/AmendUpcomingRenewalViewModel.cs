/*
 * A view model for amending an upcoming renewal of an agreement, built on the shared
 * amend-agreement base with renewal-specific metadata. After the base initialisation runs, it
 * loads the data for this journey. Continue opens a confirmation dialog that compares the
 * agreement before and after the change. Confirming runs the base confirm flow with
 * renewal-specific success, error and time-out messages. When the order is built and updated,
 * fixed renewal identifiers and the computed end date are written on top of the base order.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class AmendUpcomingRenewalViewModel : AmendAgreementBaseViewModel<BreAmendUpcomingRenewalMetadata>
    {
        public AmendUpcomingRenewalViewModel(
            INavigationService navigationService,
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
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration,
                breMetadataFactory, formatSourceFactory, usersService, telemetryService, dialogService)
        {
            Title = Translator.Translate("AmendUpcomingRenewal");
            Category = CategoryType.InPlacePipelineRenewals;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendUpcomingRenewalScreen;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.InPlacePipelineRenewalsScreen;

        /// <summary>
        /// The continuation runs once the base task finishes, whether it completed, faulted or was
        /// cancelled, so the buttons are refreshed even if the base step fails.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith(
                task =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // The continue button and the confirm command, which may be bound to a
                        // dialog on screen, get their can-execute change on the main thread.
                        ContinueCommand?.ChangeCanExecute();
                        AmendAgreementConfirmationDialogViewModel?.ConfirmCommand?.ChangeCanExecute();
                    });
                });
        }

        /// <summary>
        /// The base initialisation is awaited first, so the journey-specific data is set up only
        /// after the shared state is in place.
        /// </summary>
        protected override async Task InitializeAsync(BreAmendUpcomingRenewalMetadata breMetadata)
        {
            await base.InitializeAsync(breMetadata);
            InitializeSpecificJourneyData();
        }

        protected override async Task ExecuteContinueAsync()
        {
            // The dialog and its commands are built only on the first continue and then reused;
            // later continues only refresh the "To" text and the selected user.
            if (AmendAgreementConfirmationDialogViewModel == null)
            {
                AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel();
                // Confirm can execute only while not busy; SetIsBusy re-raises its can-execute
                // change whenever the busy state changes.
                AmendAgreementConfirmationDialogViewModel.ConfirmCommand = new AsyncCommand(() =>
                        ExecuteConfirmCommandAsync(Translator.Translate("UpcomingRenewalSuccessMessage"),
                            Translator.Translate("UpcomingRenewalErrorMessage"),
                            Translator.Translate("UpcomingRenewalTimeOutMessage")),
                    () => !IsBusy);
                AmendAgreementConfirmationDialogViewModel.ConfirmationMessage =
                    Translator.Translate("LblRenewalPriceMessage");
                // "From" describes the agreement as it was: the initial month-to-month flag, the
                // initial end date and the current renewal price. It is written once with the
                // dialog, so later edits do not change it.
                AmendAgreementConfirmationDialogViewModel.From =
                    $" {Inventory.DisplayName}, {StartDate.Rules.CurrentValue.Value.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(InitialIsMonthToMonth, InitialEndDate)}, {RenewalPrice.Rules.CurrencyFormattedCurrentValue}";
                AmendAgreementConfirmationDialogViewModel.ExecuteSelectUserCommandAsync = new AsyncCommand(NavigateToUserSelectionPageAsync);
            }

            // "To" is rebuilt on every continue from the edited values, so the start date and
            // override price must have values at this point; the price uses the override's
            // currency and decimals.
            AmendAgreementConfirmationDialogViewModel.To =
                $" {SelectedInventory.ProductTypeDescripton} {SelectedInventory.InventoryName}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, EndDate?.Value)}, {OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals)}";
            AmendAgreementConfirmationDialogViewModel.SelectedUser = SelectedUser;

            // The dialog is shown with the warning icon key and the translated "LblConfirm" title;
            // the confirm command does the actual work.
            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
        }

        /// <summary>
        /// Starts from the base order and then overwrites four identifiers with fixed values, so
        /// these win over anything the base set.
        /// </summary>
        protected override OrderDto CreateOrder()
        {
            var order = base.CreateOrder();
            order.AgreementSaleTypeId = 4;
            order.SaleTypeId = 2000;
            order.OrderOverrideTypeId = 0;
            order.AgreementSourceId = 2;
            return order;
        }

        /// <summary>
        /// The agreement end date is set before the base update runs, so the base step already sees
        /// it; GetActualEndDate must return a value here.
        /// </summary>
        protected override void UpdateOrder()
        {
            Order.AgreementEndDate = GetActualEndDate().Value;
            base.UpdateOrder();
        }
    }
}
