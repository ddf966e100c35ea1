/*
 * Drives the screen where a user asks to end an agreement early, on top of a shared
 * amend-agreement base view model. When the page is shown, the end-date field is set up from the
 * month-to-month flag, and it is set up again each time that flag changes. Validation allows
 * continuing only for a non-month-to-month agreement with a valid end date. Continuing packs the
 * chosen date and agreement into a termination context and opens the reason page along with the
 * contact.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate
{
    public class RequestToEarlyTerminateViewModel : AmendAgreementBaseViewModel<BreRequestToEarlyTerminateMetadata>
    {
        public RequestToEarlyTerminateViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiManagerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IConfiguration configuration,
            IBreMetadataFactory breMetadataFactory,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, null, telemetryService, dialogService)
        {
            Category = CategoryType.RequestToEarlyTerminate;
            Title = Translator.Translate("RequestEarlyTerminationTitle");
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.RequestEarlyTermination;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.RequestEarlyTermination;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);

            // A missing flag or a null current value counts as false, so the end date starts
            // editable with its default value.
            var isMonthToMonth = IsMonthToMonth?.CurrentValue;

            InitForMonthToMonth(isMonthToMonth.GetValueOrDefault());

            if (IsMonthToMonth != null)
            {
                // Keeps the end-date field in step with later changes to the month-to-month flag.
                IsMonthToMonth.ValueChanged += (sender, args) => InitForMonthToMonth(args.NewValue.GetValueOrDefault());
            }
        }
        /// <summary>
        /// Returns false for every month-to-month agreement; otherwise the result comes from
        /// EndDate.PeekIsValid, and a missing EndDate counts as invalid.
        /// </summary>
        protected override bool Validate()
        {
            var isMonthToMonth = IsMonthToMonth?.CurrentValue;

            return isMonthToMonth.GetValueOrDefault()
                ? false
                : EndDate?.PeekIsValid() ?? false;
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The continuation runs once the base task finishes, whatever its outcome, and
            // refreshes the command's can-execute state.
            return base.SetIsBusy(busy).ContinueWith(task => ContinueCommand?.ChangeCanExecute());
        }

        protected override async Task ExecuteContinueAsync()
        {
            // EndDate must hold a date here: month-to-month mode clears it, and Validate rejects
            // that mode.
            var terminationContext = new TerminationContext
            {
                TerminationDate = EndDate.Value.Value,
                SelectedAgreement = Agreement,
            };

            // The receiving page gets the context and the contact under these string keys.
            var navigationParameters = new NavigationParameters
            {
                {
                    "actionContext", terminationContext
                },
                {
                    "contact", Contact
                }
            };

            await NavigationService.NavigateAsync<ReasonViewModel>(navigationParameters).ConfigureAwait(false);
        }

        private void InitForMonthToMonth(bool isMonthToMonth)
        {
            // Month-to-month mode locks the date, skips its validation and clears it. The other
            // branch turns validation back on and restores the rule's default date.
            if (isMonthToMonth)
            {
                EndDate.Rules.IsEditable = false;
                EndDate.BypassValidation = true;
                EndDate.Value = null;
            }
            else
            {
                EndDate.BypassValidation = false;
                EndDate.Value = EndDate.Rules.DefaultValue;
                EndDate.Rules.IsEditable = true;
            }

            // The field's validity may have changed, so the command re-checks whether it can run.
            ContinueCommand?.ChangeCanExecute();
        }
    }
}
