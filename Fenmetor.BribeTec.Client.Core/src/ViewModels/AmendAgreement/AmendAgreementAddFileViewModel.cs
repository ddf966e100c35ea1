/*
 * Collects one document inside a larger amend-agreement flow and returns it to whichever page
 * opened it. Navigating in stores the incoming parameters, the agreement, the contact and an
 * optional callback, and can mark the file as required. Continue rebuilds the parameter set from
 * the stored one, adds the document, and either calls the callback or navigates back with it. The
 * command's enabled state depends on the busy flag and the file's validity. It is refreshed after
 * navigation and after every busy change.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// File step of the amend-agreement flows: one document for the agreement, required when the
    /// caller passes "isMandatory". Continue hands the caller's parameters plus "uploadedDocument"
    /// to the caller's "onCompleted", which confirms from this page or moves on.
    /// </summary>
    public class AmendAgreementAddFileViewModel : BaseViewModel, ISetMeBusy
    {
        /// <summary>
        /// Kept so Continue can forward everything the caller sent.
        /// </summary>
        private INavigationParameters _navigationParameters;
        /// <summary>
        /// When null, Continue navigates back instead of calling out.
        /// </summary>
        private Action<INavigationParameters> _onCompleted;
        private Agreement _agreement;
        private Contact _contact;
        private FileFieldMetaData _document;

        public AmendAgreementAddFileViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("AddDocumentTitle");
            Category = CategoryType.Customer;
            _document = new FileFieldMetaData();
            // The command is re-evaluated at the end of OnNavigatingToAsync and after every
            // SetIsBusy. Otherwise the enabled state would stay as it was when the page was built.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync, () => !IsBusy && Document.FileValue.PeekIsValid());
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AddFile;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreement;

        public AsyncCommand ContinueCommand { get; }

        public Agreement Agreement
        {
            get => _agreement;
            set => SetProperty(ref _agreement, value);
        }

        public Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public FileFieldMetaData Document
        {
            get => _document;
            set => SetProperty(ref _document, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            _navigationParameters = navigationParameters;
            if (navigationParameters.TryGetValue("agreement", out Agreement agreement))
            {
                Agreement = agreement;
            }

            if (navigationParameters.TryGetValue("contact", out Contact contact))
            {
                Contact = contact;
            }

            if (navigationParameters.TryGetValue("onCompleted", out Action<INavigationParameters> onCompleted))
            {
                _onCompleted = onCompleted;
            }

            // Without "isMandatory", Required keeps the value the field was created with in the
            // constructor.
            if (navigationParameters.TryGetValue("isMandatory", out bool isMandatory))
            {
                Document.Required = isMandatory;
            }

            // Required may have just changed, and that can change PeekIsValid, so the command
            // state is refreshed here.
            ContinueCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Routes through the override below, so outside callers that toggle busy also refresh
        /// Continue.
        /// </summary>
        public Task SetMeBusy(bool busy) => SetIsBusy(busy);

        protected override Task SetIsBusy(bool busy)
        {
            // ContinueWith runs the refresh once the base task ends, whether or not it faulted.
            return base.SetIsBusy(busy).ContinueWith(_ => ContinueCommand?.ChangeCanExecute());
        }

        private async Task ExecuteContinueAsync()
        {
            // The document is checked again on Continue, so an invalid file does nothing even if
            // the command was left enabled.
            if (!Document.IsValid)
            {
                return;
            }

            // Telemetry is sent only when a single file is present. A valid but empty optional
            // document sends none.
            var file = Document.FileValue.Value?.SingleFile;
            if (file != null)
            {
                TelemetryService.TrackActionEvent(new AddFileTelemetryAction(file.FileName));
            }

            var parameters = new NavigationParameters();
            // Copies every incoming entry except the callback, so the delegate is not handed on to
            // the next step. If nothing was stored, the copy starts empty.
            foreach (var parameter in _navigationParameters ?? new NavigationParameters())
            {
                if (parameter.Key != "onCompleted")
                {
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }

            // Update rather than Add, because the copied parameters may already hold an
            // "uploadedDocument" from an earlier pass through this page.
            parameters.Update("uploadedDocument", Document);

            // The callback decides what happens next. Without one, the document goes back to the
            // previous page in the navigation parameters.
            if (_onCompleted != null)
            {
                _onCompleted(parameters);
            }
            else
            {
                await NavigationService.NavigateBackAsync(parameters).ConfigureAwait(false);
            }
        }
    }
}
