/*
 * Lets the user pick a category and enter a description for a document passed in from the previous
 * step, then hands it to the confirmation step. OnNavigatingToAsync takes the document from the
 * "eFileDocument" parameter and loads the category list, sorted by description, until one load
 * succeeds; a failed load is sent to telemetry and shown as an error message. ContinueCommand is
 * enabled only when the page is not busy and a category is chosen. Continuing writes the category
 * id and description onto the same document object and navigates with it and the category's
 * description.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile
{
    /// <summary>
    /// Second step of a document upload: the document category (from the DocumentCategory
    /// reference list) and an optional description.
    /// </summary>
    public class AddEfileCategoryViewModel : BaseViewModel
    {
        /// <summary>
        /// The document from navigation; ExecuteContinueCommand edits this instance in place and
        /// forwards the same object.
        /// </summary>
        private EFileDocument _eFileDocument;
        private ObservableCollection<DocumentType> _documentTypes;
        private DocumentType _selectedDocumentType;
        private string _description;

        public AddEfileCategoryViewModel(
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
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => !IsBusy && SelectedDocumentType != null);
        }

        public AsyncCommand ContinueCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.FileDescription;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DocumentsEmails;

        public ObservableCollection<DocumentType> DocumentTypes
        {
            get => _documentTypes;
            set => SetProperty(ref _documentTypes, value);
        }

        public DocumentType SelectedDocumentType
        {
            get => _selectedDocumentType;
            set
            {
                if (SetProperty(ref _selectedDocumentType, value))
                {
                    // The command is asked to check again only when SetProperty reports a change,
                    // so the button follows the selection.
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            // When the key is missing or holds another type, the field keeps its earlier value,
            // which is null on a first visit.
            if (navigationParameters.TryGetValue("eFileDocument", out EFileDocument eFileDocument))
            {
                _eFileDocument = eFileDocument;
            }

            // Once a list has loaded, later visits to this page skip the fetch.
            if (DocumentTypes != null)
            {
                return;
            }

            try
            {
                var documentTypes = await ManagerService.GetDocumentTypes().ConfigureAwait(false);
                // A null response becomes an empty collection, so after any successful call
                // DocumentTypes is non-null and the load is not repeated.
                DocumentTypes = documentTypes?.OrderBy(x => x.Description).ToObservableCollection() ?? new ObservableCollection<DocumentType>();
            }
            catch (Exception ex)
            {
                // DocumentTypes stays null after a failure, so the next navigation to this page
                // tries the load again.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }

        private async Task ExecuteContinueCommand()
        {
            // The category id is cast to DocumentTypeEnum by number, e.g. Id 3 becomes
            // (DocumentTypeEnum)3, so both must use the same numbering.
            _eFileDocument.DocumentType = (DocumentTypeEnum)SelectedDocumentType.Id;
            _eFileDocument.Description = Description;

            // The keys must match those the confirmation step reads: "eFileDocument" and
            // "categoryName".
            var parameters = new NavigationParameters
            {
                { "eFileDocument", _eFileDocument },
                { "categoryName", SelectedDocumentType.Description }
            };

            await NavigationService.NavigateAsync<AddEfileConfirmationViewModel>(parameters).ConfigureAwait(false);
        }
    }
}
