/*
 * Shows the file name, description and category name of the document prepared in the earlier steps
 * and uploads it. OnNavigatingToAsync reads the document and category name from navigation
 * parameters and raises change notifications for the derived FileName and Description. Submitting
 * marks the view model busy, stamps the selected account id and a centre number on the document,
 * and saves it through ManagerService. On success it records a telemetry action, shows a success
 * message and navigates back to the documents list with a reload flag, falling back to
 * CategoryViewModel. A false save result and an exception both show the same error message, and
 * the busy flag is cleared in every case.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile
{
    /// <summary>
    /// Last step of a document upload: review the file, category and description, then upload
    /// them against the selected company at the selected centre.
    /// </summary>
    public class AddEfileConfirmationViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only from navigation; SubmitCommand's check requires it, so the command stays off
        /// until a document arrives.
        /// </summary>
        private EFileDocument _eFileDocument;
        private string _selectedCategory;

        public AddEfileConfirmationViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("AddDocumentTitle");
            Category = CategoryType.Customer;
            SubmitCommand = new AsyncCommand(ExecuteSubmitCommand, () => !IsBusy && _eFileDocument != null);
        }

        public AsyncCommand SubmitCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.FileConfirmation;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DocumentsEmails;

        /// <summary>
        /// Derived from the document, so it raises no change of its own; OnNavigatingToAsync raises
        /// it after the document is set.
        /// </summary>
        public string FileName => _eFileDocument?.EFileDoc?.SingleFile?.FileName;

        public string Description => _eFileDocument?.Description;

        public string SelectedCategory
        {
            get => _selectedCategory;
            set => SetProperty(ref _selectedCategory, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("eFileDocument", out EFileDocument eFileDocument))
            {
                _eFileDocument = eFileDocument;
                OnPropertyChanged(nameof(FileName));
                OnPropertyChanged(nameof(Description));
            }

            if (navigationParameters.TryGetValue("categoryName", out string categoryName))
            {
                SelectedCategory = categoryName;
            }

            // The document arrives after the command was built, so its check is run again; the
            // awaits above use ConfigureAwait(false), which can leave this code off the main
            // thread, so the event is posted to the main thread for the bound controls.
            Device.BeginInvokeOnMainThread(() => SubmitCommand.ChangeCanExecute());
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Re-checks SubmitCommand after each busy change so the button turns off during the
            // upload; the returned task completes once that update is queued on the main thread,
            // not once it has run.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() => SubmitCommand?.ChangeCanExecute()));
        }

        private async Task ExecuteSubmitCommand()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // A missing context or account leaves CompanyId null.
                _eFileDocument.CompanyId = Context?.SelectedAccount?.Id;
                // A centre chosen on screen wins; with none it falls back to the context's number,
                // e.g. no selection and Context.LocationNumber 12 gives CenterId 12.
                _eFileDocument.CenterId = SelectedCentreLocation?.LocationNumber ?? Context?.LocationNumber;

                var saved = await ManagerService.SaveEfile(_eFileDocument).ConfigureAwait(false);
                if (!saved)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("AddDocumentErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    // Returning inside try still runs the finally block, so the busy flag is
                    // cleared here too.
                    return;
                }

                // Telemetry is recorded only after the save reports success.
                TelemetryService.TrackActionEvent(new AddDocumentsEmailsTelemetryAction(FileName, SelectedCategory));
                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("AddDocumentSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);

                // Back to the company's documents, reloaded so the new one is listed.
                var parameters = new NavigationParameters { { "reload", true } };
                // When this back navigation reports false, the fallback returns to
                // CategoryViewModel without parameters.
                if (!await NavigationService.NavigateBackToAsync<DocumentsAndEmailsViewModel>(parameters, true).ConfigureAwait(false))
                {
                    await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the save, the dialogs or the navigation all end here and show
                // the same message as a failed save.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("AddDocumentErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Runs after success, a failed save and an exception alike, so SubmitCommand is
                // always re-enabled.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
