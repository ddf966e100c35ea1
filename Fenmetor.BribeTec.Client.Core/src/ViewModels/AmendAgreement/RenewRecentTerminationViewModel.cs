/*
 * Specializes the amend-agreement flow for renewing a recently terminated agreement. On continue
 * it shows a confirmation dialog that compares the original terms ("From") with the edited terms
 * ("To"). The dialog view model is created once and reused, and only To and SelectedUser are
 * refreshed on each continue. Confirming runs the base confirm logic with this journey's success,
 * error and timeout messages. The order comes from the base class and is then stamped with
 * renewal-specific type ids, and RelivenDate is cleared both on creation and before every update.
 */
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using System;

using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class RenewRecentTerminationViewModel : AmendAgreementBaseViewModel<BreRenewRecentTerminationMetadata>
    {
        public RenewRecentTerminationViewModel(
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
            IDialogService dialogService) :
            base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration,
                breMetadataFactory, formatSourceFactory, usersService, telemetryService, dialogService)
        {
            Title = Translator.Translate("RenewRecentTermination");
            Category = Fenmetor.BribeTec.Common.Data.CategoryType.Agreement;
        }

        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId TelemetryEventId { get => TelemetryEventId.RenewRecentTermination; }
        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.SmartSearch;

        protected override Task SetIsBusy(bool busy)
        {
            // The dialog's ConfirmCommand is disabled while busy, so it is refreshed here too; both
            // on the main thread.
            return base.SetIsBusy(busy).ContinueWith((task) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContinueCommand?.ChangeCanExecute();
                    this.AmendAgreementConfirmationDialogViewModel?.ConfirmCommand?.ChangeCanExecute();
                });
            });
        }

        protected override async Task InitializeAsync(BreRenewRecentTerminationMetadata breMetadata)
        {
            // Base initialization completes before the journey-specific data is set up.
            await base.InitializeAsync(breMetadata);
            InitializeSpecificJourneyData();
        }

        protected override async Task ExecuteContinueAsync()
        {
            // The dialog is built only on the first continue. From captures the initial inventory,
            // start date, end date and renewal price at that moment and is not recomputed on later
            // continues.
            if (AmendAgreementConfirmationDialogViewModel == null)
            {
                AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel()
                {
                    ConfirmCommand = new AsyncCommand(() => ExecuteConfirmCommandAsync(
                        successMessage: Translator.Translate("RenewRecentTerminationSuccessMessage"),
                        errorMessage: Translator.Translate("RenewRecentTerminationErrorMessage"),
                        timeoutMessage: Translator.Translate("RenewRecentTerminationTimeOutMessage")), () => !IsBusy),

                    ConfirmationMessage = Translator.Translate("LblRenewRecentTerminationMessage"),
                    From = $" {Inventory.DisplayName}, {StartDate.Rules.CurrentValue.Value.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(InitialIsMonthToMonth, InitialEndDate)}, {RenewalPrice.Rules.CurrencyFormattedCurrentValue}",
                    ExecuteSelectUserCommandAsync = new AsyncCommand(NavigateToUserSelectionPageAsync)
                };
            }

            // To is rebuilt on every continue from the currently edited values. A null EndDate is
            // passed through to GetEndDateDescription along with the month-to-month flag.
            AmendAgreementConfirmationDialogViewModel.To = $" {SelectedInventory.ProductTypeDescripton} {SelectedInventory.InventoryName}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, EndDate?.Value)}, { OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals)}";
            // The selected user is copied in each time, so the dialog shows the current choice.
            AmendAgreementConfirmationDialogViewModel.SelectedUser = SelectedUser;

            NavigationService.TryDisplayDialogWithContent(icon: "thl-warning",
                 title: Translator.Translate("LblConfirm"),
                 viewModel: AmendAgreementConfirmationDialogViewModel);

        }

        /// <summary>
        /// Starts from the base order and overrides the sale, agreement sale, override and source
        /// type ids for this renewal journey.
        /// </summary>
        protected override OrderDto CreateOrder()
        {
            var order = base.CreateOrder();

            order.AgreementSaleTypeId = (int)AgreementSaleType.RenewRecentTermination;
            order.SaleTypeId = (int)SaleType.Renewal;
            order.OrderOverrideTypeId = (int)OrderOverrideType.INTERNAL_USER_OVERRIDE;
            order.AgreementSourceId = (int)AgreementSourceType.Direct;
            // RelivenDate is always cleared for this journey, whatever the base order set.
            order.RelivenDate = null;

            return order;
        }

        protected override void UpdateOrder()
        {
            // It is cleared before base.UpdateOrder runs, so the base update already sees it as
            // null.
            Order.RelivenDate = null;
            base.UpdateOrder();
        }
    }
}
