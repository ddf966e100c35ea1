/*
 * Shows the documents of the company in the cached customer context. It fetches every page from
 * the API for one category, then narrows the loaded list in memory. Arriving on the page reads the
 * context again and reloads only when the company changed or a "reload" parameter is passed,
 * rebuilding the filter dialog's categories and centres first. The filter dialog view model is
 * created and owned here, and its Apply command is wired back to this class. Applying or removing
 * a chip goes through ReloadOrFilterAsync, which fetches again only when the category differs from
 * the last loaded one. _loadedAccountId and _lastLoadedCategory record what SearchResult currently
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Documents
{
    /// <summary>
    /// The documents (e-files, e-mails included) stored against the selected company, newest
    /// first. The category filter is sent to the server; the search text, the date range and the
    /// centre filter are applied to the loaded list. A tap opens the document's details.
    /// </summary>
    public class DocumentsAndEmailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Requested page size. A page that comes back with fewer items than this ends the paging
        /// loop in LoadDocumentsAsync, so a page of exactly 50 leads to one more request, which may
        /// come back empty.
        /// </summary>
        private const int PageSize = 50;

        private readonly IConfiguration _configuration;
        /// <summary>
        /// Created in the constructor rather than injected, and the same instance is reused for
        /// every opening. LoadDocumentsAsync, BuildFilters and ReloadOrFilterAsync read its
        /// selected category, dates and centre, so it holds the filter state between openings.
        /// </summary>
        private readonly DocumentsAndEmailsFilterDialogViewModel _filterDialog;
        private FilterableCollection<EFile> _searchResult = new FilterableCollection<EFile>();
        private ObservableCollection<Filter> _filtersApplied = new ObservableCollection<Filter>();
        private string _filter;
        private string _errorMessage;
        private EFile _selectedDocument;
        /// <summary>
        /// Company whose documents SearchResult holds; OnNavigatedToAsync compares it with the
        /// current company to decide on a reload. It is set only after a load succeeds, so a failed
        /// load is tried again the next time the page is shown.
        /// </summary>
        private string _loadedAccountId;
        /// <summary>
        /// Category id of the last successful load. It starts at 0, the same id as "all
        /// categories", so choosing "all" before any load does not force a request.
        /// </summary>
        private int _lastLoadedCategory;

        public DocumentsAndEmailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translator,
            ITelemetryService telemetryService,
            IConfiguration configuration)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _configuration = configuration;
            Title = Translator.Translate("DocumentsAndEmailsTitle");
            Category = CategoryType.Customer;

            _filterDialog = new DocumentsAndEmailsFilterDialogViewModel(formatSourceFactory, translator);
            // Apply is enabled only while the dialog's to-date validatable reports itself valid.
            _filterDialog.ApplyCommand = new AsyncCommand(ExecuteApplyFilterCommand, () => _filterDialog.ToDateValidatable.PeekIsValid());

            FilterCommand = new Command(ExecuteFilterCommand);
            // CanExecute is re-evaluated in OnNavigatingToAsync once Context has been read.
            OpenFilterCommand = new Command(ExecuteOpenFilterCommand, () => HasCustomerContext);
            RemoveFilterCommand = new Command<Filter>(async filter => await ExecuteRemoveFilterCommand(filter).ConfigureAwait(false));
            ItemSelectedCommand = new Command<EFile>(async document => await ExecuteItemSelectedCommand(document).ConfigureAwait(false));
            // Both tap commands lead to the same details navigation.
            DocumentsEmailCommand = new Command<EFile>(async document => await ExecuteItemSelectedCommand(document).ConfigureAwait(false));
            // Disabled while busy; SetIsBusy re-evaluates this CanExecute on every busy change.
            AddDocumentCommand = new AsyncCommand(ExecuteAddDocumentCommand, () => HasCustomerContext && !IsBusy);
            // Reloads with the dialog's current category without rebuilding the dialog or clearing
            // the chips.
            RefreshCommand = new AsyncCommand(() => LoadDocumentsAsync());
        }

        public Command FilterCommand { get; }

        public Command OpenFilterCommand { get; }

        public Command<Filter> RemoveFilterCommand { get; }

        public Command<EFile> ItemSelectedCommand { get; }

        public Command<EFile> DocumentsEmailCommand { get; }

        /// <summary>
        /// Starts the upload of a new document for the company (file, category, confirmation).
        /// </summary>
        public AsyncCommand AddDocumentCommand { get; }

        public AsyncCommand RefreshCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.FilterDocuments;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DocumentsEmails;

        /// <summary>
        /// Search text; it is applied to the loaded list on return (FilterCommand).
        /// </summary>
        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public FilterableCollection<EFile> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }

        /// <summary>
        /// The chips of the filters chosen in the filter dialog.
        /// </summary>
        public ObservableCollection<Filter> FiltersApplied
        {
            get => _filtersApplied;
            set => SetProperty(ref _filtersApplied, value);
        }

        public EFile SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                // The flag is cleared on the previous document before the swap and set on the new
                // one. Through this property, at most one document is marked selected.
                if (_selectedDocument != null)
                {
                    _selectedDocument.IsSelected = false;
                }

                SetProperty(ref _selectedDocument, value);

                if (_selectedDocument != null)
                {
                    _selectedDocument.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Shown instead of the list when loading failed or found nothing.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            // Read here as well, so the CanExecute states refreshed below match the current
            // company before the page appears.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            // Dispatched to the UI thread because the awaits above use ConfigureAwait(false) and
            // may resume on another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                OpenFilterCommand.ChangeCanExecute();
                AddDocumentCommand.ChangeCanExecute();
            });
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Read again on the way back: the customer picker of the header may have changed the
            // company.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            // Without a company there is nothing to list: the customer picker comes first.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
                return;
            }

            // The list is reloaded when the company changed or after an upload ("reload").
            navigationParameters.TryGetValue("reload", out bool reload);
            if (reload || _loadedAccountId != Context.SelectedAccount.Id)
            {
                // Rebuilding the dialog also replaces the applied chips with an empty collection,
                // so a company change does not keep showing the previous filters.
                await InitializeFilterDialogAsync().ConfigureAwait(false);
                await LoadDocumentsAsync().ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The continuation runs whether the base task succeeded or failed, and the refresh is
            // posted to the main thread. The ?. covers a call made before the command has been
            // assigned.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() => AddDocumentCommand?.ChangeCanExecute()));
        }

        private async Task InitializeFilterDialogAsync()
        {
            try
            {
                var documentTypes = await ManagerService.GetDocumentTypes().ConfigureAwait(false);
                // Category 0 stands for every category.
                var categories = new List<DocumentType> { new DocumentType { Id = 0, Description = Translator.Translate("AllCategoriesLabel") } };
                // Server types, sorted by description, follow the "all" entry. A null response
                // leaves only that entry.
                categories.AddRange(documentTypes?.OrderBy(x => x.Description) ?? Enumerable.Empty<DocumentType>());
                _filterDialog.DocumentCategories = categories;
                // The selected centre's location number, or null when no centre is selected, is
                // passed to the dialog to build its centre options.
                _filterDialog.CreateCenterFilters(SelectedCentreLocation?.LocationNumber);
                FiltersApplied = new ObservableCollection<Filter>();
            }
            catch (Exception ex)
            {
                // The failure is only tracked. The dialog may keep its earlier categories, and
                // OnNavigatedToAsync still runs the load that follows.
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Loads every page of the company's documents for the chosen category, newest first.
        /// </summary>
        private async Task LoadDocumentsAsync()
        {
            var accountId = Context?.SelectedAccount?.Id;
            if (string.IsNullOrEmpty(accountId))
            {
                // With no company no request is made, and the busy state and messages stay
                // untouched.
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                ErrorMessage = null;

                // With no category selected, 0 is sent.
                var categoryId = _filterDialog.SelectedDocumentCategory?.Id ?? 0;
                // One continuation token is reused and its NextPage is advanced after each full
                // page, so each request asks for the next 50 items.
                var token = new Continuation(PageSize);
                var documents = new List<EFile>();
                while (true)
                {
                    // A null page counts as empty and ends the loop.
                    var page = (await ManagerService.GetCompanyEfiles(accountId, categoryId, token).ConfigureAwait(false))?.ToList() ?? new List<EFile>();
                    documents.AddRange(page);
                    // A short page is the last one.
                    if (page.Count < PageSize)
                    {
                        break;
                    }

                    token.NextPage++;
                }

                _loadedAccountId = accountId;
                _lastLoadedCategory = categoryId;
                // Sorted once here, newest CreateDate first.
                var result = new FilterableCollection<EFile>(documents.OrderByDescending(x => x.CreateDate));
                // The current search text, dates and centre are applied straight away, so a reload
                // keeps the list narrowed as before.
                result.SetFilters(BuildFilters());
                SearchResult = result;
                // An empty filtered view shows the no-results message even when the server
                // returned documents.
                ErrorMessage = SearchResult.FilteredCollection.Any() ? null : Translator.Translate("NoResultsInfo");
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                // Both the in-page message and a dialog report the failure. SearchResult and the
                // recorded account and category keep their previous values.
                ErrorMessage = Translator.Translate("ErrorOccurred");
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The list filters: search text (in the name or the file name), the date range (whole
        /// days) and, unless "all centres" is chosen, the centre the document was filed at.
        /// </summary>
        private IEnumerable<Func<EFile, bool>> BuildFilters()
        {
            var filters = new List<Func<EFile, bool>>();
            // The text is trimmed, so whitespace alone adds no filter.
            var text = Filter?.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // Case-insensitive substring match. A null name or file name turns into -1 and
                // counts as no match.
                filters.Add(x => (x.Name?.IndexOf(text, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0
                                 || (x.OriginalFileName?.IndexOf(text, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
            }

            // Only the date parts are compared, so a to-date of day D keeps documents created late
            // on day D.
            var fromDate = _filterDialog.FromDate?.Date;
            if (fromDate.HasValue)
            {
                filters.Add(x => x.CreateDate.Date >= fromDate.Value);
            }

            var toDate = _filterDialog.ToDate?.Date;
            if (toDate.HasValue)
            {
                filters.Add(x => x.CreateDate.Date <= toDate.Value);
            }

            var centerId = _filterDialog.SelectedCenterFilter?.CenterId;
            // A selected centre with an empty id stands for all centres and adds no filter.
            if (_filterDialog.SelectedCenterFilter != null && !string.IsNullOrEmpty(centerId))
            {
                // Documents without a location number pass every centre filter.
                filters.Add(x => string.IsNullOrEmpty(x.LocationNumber) || x.LocationNumber == centerId);
            }

            return filters;
        }

        private void ApplyListFilters()
        {
            SearchResult?.SetFilters(BuildFilters());
            // The ?? binds before ?:, so a null SearchResult or FilteredCollection gives false and
            // shows the no-results message.
            ErrorMessage = SearchResult?.FilteredCollection?.Any() ?? false ? null : Translator.Translate("NoResultsInfo");
        }

        private void ExecuteFilterCommand()
        {
            MessagingCenter.Send(this, "UnfocusSearchBar");
            ApplyListFilters();
            if (!string.IsNullOrEmpty(Filter))
            {
                // Telemetry is recorded only for non-empty text, and the text is sent untrimmed.
                TelemetryService.TrackActionEvent(new SearchTextCompanyTelemetryAction(Filter));
            }
        }

        private void ExecuteOpenFilterCommand()
        {
            // The same dialog view model instance is shown each time, so earlier selections appear
            // again.
            NavigationService.TryDisplayDialogWithContent("thl-filter-fill", Translator.Translate("FilterTitle"), _filterDialog);
        }

        /// <summary>
        /// A new category means another request; dates and centre only filter the loaded list.
        /// </summary>
        private async Task ExecuteApplyFilterCommand()
        {
            // The dialog is closed first, then the chips are rebuilt from the dialog's current
            // selections.
            await NavigationService.PopDialog().ConfigureAwait(false);
            FiltersApplied = new ObservableCollection<Filter>(_filterDialog.GetFilters().ToList());
            await ReloadOrFilterAsync().ConfigureAwait(false);
        }

        private async Task ExecuteRemoveFilterCommand(Filter filter)
        {
            if (filter == null)
            {
                return;
            }

            // The chip's selection is removed from the dialog and the chips are rebuilt from what
            // remains. If that changes the category, ReloadOrFilterAsync fetches again.
            _filterDialog.RemoveFilter(filter);
            FiltersApplied = new ObservableCollection<Filter>(_filterDialog.GetFilters().ToList());
            await ReloadOrFilterAsync().ConfigureAwait(false);
        }

        private async Task ReloadOrFilterAsync()
        {
            var categoryId = _filterDialog.SelectedDocumentCategory?.Id ?? 0;
            // Example: the last load used 0 and the user picks category 7, so a new request is
            // made. Changing only the dates while 7 stays selected filters the loaded list.
            if (categoryId != _lastLoadedCategory)
            {
                await LoadDocumentsAsync().ConfigureAwait(false);
                return;
            }

            // Posted to the UI thread because it replaces bound state. The returned task does not
            // wait for the filtering to finish.
            Device.BeginInvokeOnMainThread(ApplyListFilters);
        }

        private async Task ExecuteItemSelectedCommand(EFile document)
        {
            // Taps are ignored while a load is running.
            if (document == null || IsBusy)
            {
                return;
            }

            SelectedDocument = document;
            var parameters = new NavigationParameters
            {
                { "document", document }
            };

            // The document object itself is passed under the "document" key.
            await NavigationService.NavigateAsync<DocumentDetailsViewModel>(parameters).ConfigureAwait(false);
        }

        private async Task ExecuteAddDocumentCommand()
        {
            await NavigationService.NavigateAsync<AddEfileDocumentViewModel>().ConfigureAwait(false);
        }
    }
}
