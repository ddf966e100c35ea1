/*
 * Drives the journey that changes the price of an upcoming renewal, on top of the shared amend
 * agreement base view model, and passes null for the users service. Continue opens a confirmation
 * dialog that compares the agreement's renewal price with the override price over the same start
 * and end dates. Confirm closes that dialog, marks the view busy and sends the new auto-renewal
 * price for the agreement's booking. It then reports success, failure or timeout in a message
 * dialog and clears the busy state at the end. Busy changes re-evaluate Continue and Confirm on
 * the main thread.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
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
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Diagnostics.Events;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class AmendUpcomingRenewalPriceViewModel : AmendAgreementBaseViewModel<BreAmendUpcomingRenewalPriceMetadata>
    {
        public AmendUpcomingRenewalPriceViewModel(INavigationService navigationService,
                                      INavigationStore navigationStore,
                                      IApiService apiManagerService,
                                      IToastMessageHelper toastMessageHelper,
                                      ITranslator translator,
                                      IConfiguration configuration,
                                      IBreMetadataFactory breMetadataFactory,
                                      IFormatSourceFactory formatSourceFactory,
                                      ITelemetryService telemetryService,
                                      IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory,null, telemetryService, dialogService)
        {
            Title = Translator.Translate("AmendUpcomingRenewalPrice");
            Category = CategoryType.Recommendation;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendUpcomingRenewalJourney;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BookingJourney;

        /// <summary>
        /// Only the override price is checked; a null OverridePrice counts as invalid.
        /// </summary>
        protected override bool Validate() => OverridePrice?.Validate() ?? false;

        protected override Task SetIsBusy(bool busy)
        {
            // The awaits in ExecuteConfirmCommand use ConfigureAwait(false), so SetIsBusy can be
            // called off the UI thread. For that reason the CanExecute refresh is posted to the
            // main thread, whether the base task succeeded or faulted.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContinueCommand?.ChangeCanExecute();
                    if (AmendAgreementConfirmationDialogViewModel?.ConfirmCommand != null)
                    {
                        AmendAgreementConfirmationDialogViewModel.ConfirmCommand.ChangeCanExecute();
                    }
                });
            });
        }

        protected override async Task ExecuteContinueAsync()
        {
            // Built only on the first Continue, so From keeps the terms shown the first time while
            // To is refreshed on every press.
            if (AmendAgreementConfirmationDialogViewModel == null)
            {
                AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel();
                // CanExecute is !IsBusy, so Confirm is disabled from the moment
                // ExecuteConfirmCommand sets busy until its finally block clears it.
                AmendAgreementConfirmationDialogViewModel.ConfirmCommand = new AsyncCommand(ExecuteConfirmCommand, () => !IsBusy);
                AmendAgreementConfirmationDialogViewModel.ConfirmationMessage = Translator.Translate("LblRenewalPriceMessage");
                AmendAgreementConfirmationDialogViewModel.From = $" {Agreement.Title}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - " +
                                                                $"{EndDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())}, {RenewalPrice.Rules.CurrencyFormattedCurrentValue}";
            }
            // To differs from From only in the price. It is rebuilt here so a changed override
            // price shows when Continue is pressed again.
            AmendAgreementConfirmationDialogViewModel.To = $" {Agreement.Title}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - " +
                                                            $"{EndDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())}, {OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals)}";
            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
        }

        private async Task ExecuteConfirmCommand()
        {
            try
            {
                // The confirmation dialog is closed before the request starts, so the result
                // message dialogs appear over the page rather than over it.
                await NavigationService.PopDialog().ConfigureAwait(false);
                // Setting busy disables Confirm and Continue, which blocks a second submission
                // while the request is in flight.
                await SetIsBusy(true).ConfigureAwait(false);
                var success = await ManagerService.UpdateBookingAutoRenewalPrice(Agreement.BookingId, OverridePrice.Value.Value)
                                                    .ConfigureAwait(false);

                // A false result stays on the page. It logs an error built from the resource text
                // and shows the translated error message.
                if (!success)
                {
                    Telemetry.TrackError(new Exception(AppResources.UpcomingRenewalPriceErrorMessage));
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpcomingRenewalPriceErrorMessage"),
                     Translator.Translate("Ok")).ConfigureAwait(false);
                }
                else
                {
                    // The telemetry records the agreement's Price, not the override price. If
                    // Agreement is null, the ?. chain yields null for each of these values.
                    // Navigation back happens only after the success message is dismissed.
                    TelemetryService.TrackActionEvent(new SubmitAmendUpcomingRenewalTelemetryAction(Agreement?.BookingId, Order?.Id, Agreement?.Price.ToString(CultureInfo.InvariantCulture), Agreement?.Title));
                    await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("UpcomingRenewalPriceSuccessMessage"),
                     Translator.Translate("Ok")).ConfigureAwait(false);
                    await NavigationService.NavigateBackAsync().ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException exception)
            {
                // TaskCanceledException is caught before Exception because it derives from it. The
                // timeout message is shown only while this view model is still the current one, so
                // a user who has left the page gets no dialog.
                Telemetry.TrackError(exception);

                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), Translator.Translate("UpcomingRenewalPriceTimeOutMessage"),
                     Translator.Translate("Ok")).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                // Any other failure is logged and shows the same error message as a false result.
                Telemetry.TrackError(exception);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpcomingRenewalPriceErrorMessage"),
                     Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every path, including after navigating back, so the busy flag never
                // stays set and the commands are re-enabled.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
