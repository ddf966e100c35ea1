/*
 * Receives the contact, the prepared termination, the agreement and an optional uploaded document
 * as navigation parameters, and builds before and after summaries from them. On submit it first
 * attaches the document, then confirms the termination with only the exit fees still marked for
 * inclusion. Both service calls share one cancellation token whose timeout comes from
 * configuration. A timeout, a refusal and any other failure each lead to a different dialog, and
 * the busy flag is cleared in every case. If no account is selected when the page appears, the
 * page returns to the navigation menu.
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
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate
{
    /// <summary>
    /// Last step of the early termination: shows the agreement before and after, the exit fees of
    /// the prepared termination (each can be left out), attaches the uploaded document and
    /// confirms the termination.
    /// </summary>
    public class SummaryConfirmationViewModel : BaseViewModel
    {
        /// <summary>
        /// Read only for "jobStatusPollingTimeout" in PollingTimeout.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Supplies the format string used by FormatDate for both summaries.
        /// </summary>
        private readonly IFormatSource _dateTimeFormatSource;

        private Agreement _selectedAgreement;
        private Contact _contact;
        private TerminationContext _terminationContext;
        private FileFieldMetaData _document;
        /// <summary>
        /// Shown so the user can switch fees off. Only fees with IncludeExitFee set are sent on
        /// submit.
        /// </summary>
        private IEnumerable<ExitFee> _terminationExitFees;

        public SummaryConfirmationViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translator,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            _configuration = configuration;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            Title = Translator.Translate("RequestEarlyTerminationTitle");
            Category = CategoryType.Customer;
            // Enabled only when a prepared termination exists and no submit is running. It is
            // refreshed when TerminationContext changes and after every busy change.
            SubmitCommand = new AsyncCommand(ExecuteSubmitAsync, () => TerminationContext?.Termination != null && !IsBusy);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.RequestToEarlyTerminationSummary;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.RequestEarlyTermination;

        public AsyncCommand SubmitCommand { get; }

        public Agreement SelectedAgreement
        {
            get => _selectedAgreement;
            set
            {
                // The summaries are raised only on a real change, since both read the agreement.
                if (SetProperty(ref _selectedAgreement, value))
                {
                    OnPropertyChanged(nameof(FromSummary));
                    OnPropertyChanged(nameof(ToSummary));
                }
            }
        }

        public Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public TerminationContext TerminationContext
        {
            get => _terminationContext;
            set
            {
                if (SetProperty(ref _terminationContext, value))
                {
                    // Only ToSummary depends on the termination date. FromSummary reads just the
                    // agreement, so it is not raised here.
                    OnPropertyChanged(nameof(ToSummary));
                    SubmitCommand?.ChangeCanExecute();
                }
            }
        }

        public IEnumerable<ExitFee> TerminationExitFees
        {
            get => _terminationExitFees;
            set => SetProperty(ref _terminationExitFees, value);
        }

        /// <summary>
        /// The agreement as it stands: "From: product - start - end".
        /// </summary>
        public string FromSummary => SelectedAgreement == null
            ? string.Empty
            : $"From: {SelectedAgreement.ProductTypeName} - {FormatDate(SelectedAgreement.StartDateTime)} - {FormatDate(SelectedAgreement.EndDateTime)}";

        /// <summary>
        /// The agreement once terminated: it ends on the chosen termination date.
        /// </summary>
        public string ToSummary => SelectedAgreement == null || TerminationContext == null
            ? string.Empty
            : $"To: {SelectedAgreement.ProductTypeName} - {FormatDate(SelectedAgreement.StartDateTime)} - {FormatDate(TerminationContext.TerminationDate)}";

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("contact", out Contact contact))
            {
                Contact = contact;
            }

            if (navigationParameters.TryGetValue("actionContext", out TerminationContext terminationContext))
            {
                TerminationContext = terminationContext;
                // A context without a termination or fees gives an empty list rather than null.
                // ToList takes a snapshot of the sequence.
                TerminationExitFees = terminationContext?.Termination?.ExitFees?.ToList() ?? new List<ExitFee>();
            }

            // An explicit "agreement" parameter wins over the context's agreement. With neither,
            // both summaries are empty strings.
            SelectedAgreement = navigationParameters.TryGetValue("agreement", out Agreement agreement)
                ? agreement
                : TerminationContext?.SelectedAgreement;

            // The document is optional. Without it, submit skips the attachment call.
            if (navigationParameters.TryGetValue("uploadedDocument", out FileFieldMetaData document))
            {
                _document = document;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The page is useless without a selected account, so it returns to the menu as soon as
            // it appears.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy) => base.SetIsBusy(busy).ContinueWith(_ => SubmitCommand?.ChangeCanExecute());

        /// <summary>
        /// Attaches the document when one was uploaded, then confirms the termination with the
        /// exit fees still switched on. The prepare and attach steps time out after the polling
        /// timeout.
        /// </summary>
        private async Task ExecuteSubmitAsync()
        {
            // The busy flag is set before the try, so the finally clears it on every exit,
            // including the early return after a refusal.
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // The timer starts here and covers the attach and confirm calls together. With the
                // default of 60 seconds, an attach that takes 50 leaves 10 for the confirm.
                using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(PollingTimeout)))
                {
                    var termination = TerminationContext.Termination;
                    var file = _document?.FileValue?.Value?.SingleFile;
                    if (file != null)
                    {
                        var attachment = new BookingTerminationAttachment { Url = file.Url, Description = file.FileName };
                        // A null reply keeps the termination already in hand, so the confirm still
                        // proceeds.
                        termination = await ManagerService.AddAttachmentToTermination(termination.Id, attachment, cancellationTokenSource.Token).ConfigureAwait(false)
                                      ?? termination;
                    }

                    // Replaces the fee list with just the included ones. If every fee is switched
                    // off, an empty list is sent.
                    termination.ExitFees = TerminationExitFees?.Where(fee => fee.IncludeExitFee).ToList() ?? new List<ExitFee>();

                    var confirmed = await ManagerService.ConfirmBookingTermination(termination, cancellationTokenSource.Token).ConfigureAwait(false);
                    // On refusal the context keeps its old termination, and no success message or
                    // navigation follows.
                    if (!confirmed)
                    {
                        await TelemetryService.TrackError(new Exception("Early termination of booking " + termination.BookingId + " was not confirmed"));
                        await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
                        return;
                    }

                    // The context now holds the confirmed version, including any attachment
                    // result.
                    TerminationContext.Termination = termination;
                    TelemetryService.TrackActionEvent(new SubmitEarlyTerminationTelemetryAction(termination.BookingId,
                        termination.TerminationTypeId.ToString(CultureInfo.InvariantCulture),
                        termination.TerminationReasonId.ToString(CultureInfo.InvariantCulture)));
                }

                // Reached only after a confirmed submit, once the token source has been disposed.
                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("EarlyTerminationSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                await NavigationService.NavigateBackTo<NavigationItemViewModel>().ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutException)
            {
                await TelemetryService.TrackError(timeoutException);
                // The timeout dialog is shown only if the user is still on this page. This catch
                // must come before the general one, because C# rejects a more specific catch
                // placed after catch (Exception).
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), Translator.Translate("EarlyTerminationTimeOutMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the current culture with the format string from the DateTime format source.
        /// </summary>
        private string FormatDate(DateTime date) => date.ToString(_dateTimeFormatSource.GetFormat());

        /// <summary>
        /// The configured value is read as whole seconds. For example, "90" gives 90, while a
        /// missing or non-numeric value gives 60.
        /// </summary>
        private int PollingTimeout => int.TryParse(_configuration.GetString("jobStatusPollingTimeout"), out var seconds) ? seconds : 60;
    }
}
