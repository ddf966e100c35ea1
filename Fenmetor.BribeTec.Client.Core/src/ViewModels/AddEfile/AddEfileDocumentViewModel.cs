/*
 * Lets the user pick one file for the selected company and passes it on to
 * AddEfileCategoryViewModel as an EFileDocument under the "eFileDocument" key. The constructor
 * creates a required file-upload field. ContinueCommand's can-execute check reads the chosen
 * file's name through that field. Navigating in loads the cached Customer context before the user
 * can act.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile
{
    /// <summary>
    /// First step of a document upload for the selected company: pick the file. Continue is
    /// enabled once a file is chosen and leads to the category step.
    /// </summary>
    public class AddEfileDocumentViewModel : BaseViewModel
    {
        private FileFieldMetaData _document;

        public AddEfileDocumentViewModel(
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
            // The field starts empty, so Continue begins disabled until a file with a name is
            // chosen.
            _document = new FileFieldMetaData() { FieldType = UIFieldTypes.FileUpload, Required = true };
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => CanExecuteContinue);
        }

        public AsyncCommand ContinueCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AddFile;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DocumentsEmails;

        public FileFieldMetaData Document
        {
            get => _document;
            set => SetProperty(ref _document, value);
        }

        /// <summary>
        /// Each step is null-conditional, so a missing field, value or file gives a null name and
        /// keeps Continue off. An empty file name also counts as no file.
        /// </summary>
        private bool CanExecuteContinue => !IsBusy && !string.IsNullOrEmpty(Document?.FileValue?.Value?.SingleFile?.FileName);

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
        }

        private async Task ExecuteContinueCommand()
        {
            // Validation runs again on Continue. When it fails, the page stays put and nothing is
            // navigated.
            if (!Document.FileValue.Validate())
            {
                return;
            }

            // The whole file value is wrapped, not only its SingleFile.
            var parameters = new NavigationParameters
            {
                { "eFileDocument", new EFileDocument { EFileDoc = Document.FileValue.Value } }
            };

            await NavigationService.NavigateAsync<AddEfileCategoryViewModel>(parameters).ConfigureAwait(false);
        }
    }
}
