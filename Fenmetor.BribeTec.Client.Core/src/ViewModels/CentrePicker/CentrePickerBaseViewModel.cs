/*
 * Drives a centre-selection screen. On construction it shows the recently selected centres, loads
 * the country list and asks for location permission. Search text builds a paged data source that
 * queries the API with the current filter, the sort rule, the user's position (or the home centre
 * as a fallback) and a bypass flag. Each page then replaces or extends the bound collection on the
 * main thread. One selector dialog model is shared by every sort dialog opening; its apply command
 * sets the sort rule, which reruns the search, while subclasses supply ContinueCommand, which
 * selection changes re-evaluate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Geolocation;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = Fenmetor.BribeTec.Common.Data.Location;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker
{
    /// <summary>
    ///  Base centre picker view model.
    /// </summary>
    /// <seealso cref="BaseViewModel" />
    public abstract class CentrePickerBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared against the Id of each of the user's authorized modules in IsBypassEnabled; a
        /// match turns on the bypass flag passed to the search.
        /// </summary>
        private const string HasGlobalAccess = "300120000";
        private readonly IGeolocator _geolocator;
        private readonly IConfiguration _configuration;
        private readonly IPermissionsService _permissionsService;
        private string _filter;
        /// <summary>
        /// Backing field for GroupedAndFilteredCentres, also read directly by HasMore.
        /// </summary>
        private ObservableRangeCollection<Location> _centres;
        private Option _selectedSortingRule;
        private bool _areSearchResults;
        /// <summary>
        /// Null until PageSize is first read, then holds the parsed configuration value.
        /// </summary>
        private int? _pageSize;
        private Command<Location> _itemSelectedCommand;
        private SelectorDialogViewModel _centreSortFilter;
        private IEnumerable<Country> _countries;
        /// <summary>
        /// Created anew by each non-blank search, so paging continues the latest query; null until
        /// the first such search.
        /// </summary>
        private VirtualizedDataSource<Location> _dataSource;
        private Location _selectedCentre;

        public CentrePickerBaseViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IGeolocator geolocator,
            IToastMessageHelper toastMessageHelper,
            IConfiguration configuration,
            ISettingsService settingsService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IPermissionsService permissionsService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Category = CategoryType.Centre;
            _geolocator = geolocator;
            _configuration = configuration;
            _permissionsService = permissionsService;
            InitializeSort();
            // Search and return share one command, so submitting from the keyboard behaves like
            // pressing search.
            SearchCommand = ReturnCommand = new AsyncCommand<string>(ExecuteSearchCommand);
            LoadMoreCommand = new AsyncCommand(LoadMoreCentres);
            OpenSortDialogCommand = new Command(ExecuteOpenSortDialogCommand);

            // Initialize is started here without awaiting; the task is kept so later code can wait
            // for recents, countries and the permission request.
            Initialized = Initialize();
        }

        public AsyncCommand<string> SearchCommand { get; }

        public AsyncCommand<string> ReturnCommand { get; }

        public Command OpenSortDialogCommand { get; }

        public AsyncCommand ContinueCommand { get; internal set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.CentreSelectionPageLoad;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.CentreSelectionLoad;

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }
        public Option SelectedSortingRule
        {
            get => _selectedSortingRule;
            set
            {
                if (SetProperty(ref _selectedSortingRule, value))
                {
                    // Changing the rule reruns the search for the current Filter on a thread-pool
                    // thread; with a blank Filter this just reloads the recent centres.
                    Task.Run(async () => await ExecuteSearchCommand(Filter));
                }
            }
        }

        public bool AreSearchResults
        {
            get => _areSearchResults;
            set => SetProperty(ref _areSearchResults, value);
        }

        public ObservableRangeCollection<Location> GroupedAndFilteredCentres
        {
            get => _centres;
            set
            {
                // Only replacing the instance clears the selection and re-raises
                // IsCollectionEmpty; appending pages to the same instance does neither.
                if (SetProperty(ref _centres, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                    SelectedCentre = null;
                }
            }
        }

        public AsyncCommand LoadMoreCommand { get; }

        /// <summary>
        /// A null collection gives null, and null &lt;= 0 is false, so this is true only for an
        /// existing, empty collection.
        /// </summary>
        public bool IsCollectionEmpty => GroupedAndFilteredCentres?.Count() <= 0;

        public Location SelectedCentre
        {
            get => _selectedCentre;
            set
            {
                // The old item is always unmarked first; passing the already-selected item stores
                // null, so a second tap on the same centre deselects it.
                if (_selectedCentre != null)
                {
                    _selectedCentre.IsSelected = false;
                }

                SetProperty(ref _selectedCentre, value == _selectedCentre ? null : value);

                if (_selectedCentre != null)
                {
                    _selectedCentre.IsSelected = true;
                }

                // Null-conditional because the first selection reset runs from Initialize,
                // possibly before a subclass constructor has assigned ContinueCommand.
                ContinueCommand?.ChangeCanExecute();
            }
        }

        public Command<Location> ItemSelectedCommand
        {
            get =>
                _itemSelectedCommand
                ?? (_itemSelectedCommand = new Command<Location>((Location centre) =>
                    {
                        SelectedCentre = centre;
                        // Sends the "UnfocusSearchBar" message with this view model as sender to
                        // any subscriber.
                        MessagingCenter.Send(this, "UnfocusSearchBar");
                    }));
        }

        public bool HasMore
        {
            // Offline means no more pages. A short list means the last page was partial, e.g. 7
            // items with a page size of 20. Otherwise the data source decides, and with no data
            // source (only recents shown) there is nothing more.
            get
            {
                if (!ManagerService.NetworkAvailable)
                {
                    return false;
                }

                // When the collection is null the count is null and the short-page check is
                // skipped.
                int? griedCentresCount = _centres?.Count;
                if (griedCentresCount < PageSize && griedCentresCount != null)
                {
                    return false;
                }

                if (_dataSource != null)
                {
                    return !_dataSource.IsEndReached;
                }

                return false;
            }
        }

        internal Task Initialized { get; set; }

        /// <summary>
        /// Parsed from the "centreSearchPageSize" setting on first use and cached; a missing or
        /// non-numeric value makes int.Parse throw at that first use.
        /// </summary>
        protected int PageSize => (_pageSize = _pageSize ?? int.Parse(_configuration.GetString("centreSearchPageSize"))).Value;

        protected bool IsBypassEnabled
        {
            get
            {
                // The == true comparison treats a null module list as no match.
                if (ManagerService.User.AuthorizedModules?.Any(x => x.Id == HasGlobalAccess)==true)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Writes the field without SetProperty, so no change notification is raised, no item's
        /// IsSelected changes and ContinueCommand is not re-evaluated.
        /// </summary>
        protected void SetSelectedCentrePrivatly(Location selectedCentre)
        {
            _selectedCentre = selectedCentre;
        }

        private async Task Initialize()
        {
            // Recents appear before countries are fetched, so results arriving early get no
            // filled-in country names.
            await LoadDataAsync().ConfigureAwait(false);

            _countries = await ManagerService.GetCountries().ConfigureAwait(false);
            // The permission result is not used here; GetUserPosition copes with no position being
            // available.
            await _permissionsService.RequestLocationWhenInUsePermission();
        }

        private async Task LoadDataAsync()
        {
            // Recently selected centres form the default list; HasMore is raised because the list
            // instance changed.
            var recentCentres = await NavigationService.RetrieveRecentlySelectedItems<Location>(ContextType.Centre).ConfigureAwait(false);
            GroupedAndFilteredCentres = new ObservableRangeCollection<Location>(recentCentres);
            OnPropertyChanged(nameof(HasMore));
        }

        private async Task ExecuteSearchCommand(string text)
        {
            AreSearchResults = true;

            // Blank or whitespace text shows recents instead of querying, and the previous data
            // source is left in place.
            if (string.IsNullOrWhiteSpace(text))
            {
                await LoadDataAsync().ConfigureAwait(false);
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);

            Position userLocation = await GetUserPosition().ConfigureAwait(false);
            // Falls back to the home centre's coordinates when the device gives no position.
            userLocation = userLocation ?? new Position(ManagerService.User.HomeCentre.Latitude, ManagerService.User.HomeCentre.Longitude);
            // The lambda captures userLocation, so every page of this query uses the same
            // position; the data source passes each page its continuation token.
            _dataSource = new VirtualizedDataSource<Location>(x => SearchCenters(x, userLocation), PageSize);
            if (!_dataSource.IsEndReached)
            {
                // Unwrap makes the await cover the inner async continuation, including clearing
                // busy; a faulted or empty first page shows an empty list.
                await _dataSource.GetMoreAsync().ContinueWith(async task =>
                {
                    if (!ValidateTaskException(task) && task?.Result?.Any() == true)
                    {
                        UpdateResponseWithCountyName(task, false);
                    }
                    else
                    {
                        GroupedAndFilteredCentres = new ObservableRangeCollection<Location>();
                    }

                    await SetIsBusy(false);
                }).Unwrap().ConfigureAwait(false);
            }

            OnPropertyChanged(nameof(HasMore));

            // Add telemetry event reporting.
            TelemetryService.TrackActionEvent(new SearchTextCenterTelemetryAction(text));
        }

        private Task<IEnumerable<Location>> SearchCenters(Continuation token, Position userLocation)
        {
            // Reads the Filter property at call time rather than the search text argument, and
            // sends the selected rule's Item as a string.
            return ManagerService.SearchCentersAdvanced(ManagerService?.User?.LocationNumbers, Filter, SelectedSortingRule.Item.ToString(), userLocation, token, IsBypassEnabled);
        }

        private async Task LoadMoreCentres()
        {
            // Pages onward from the data source of the last non-blank search.
            if (!_dataSource.IsEndReached)
            {
                await SetIsBusy(true);
                await _dataSource.GetMoreAsync().ContinueWith(async (task) =>
                {
                    // A failed or empty page leaves the current list unchanged.
                    if (!ValidateTaskException(task) && task?.Result?.Any() == true)
                    {
                        UpdateResponseWithCountyName(task, true);
                    }

                    await SetIsBusy(false);
                }).ConfigureAwait(false);
            }

            OnPropertyChanged(nameof(HasMore));
        }

        private void UpdateResponseWithCountyName(Task<IEnumerable<Location>> locationsTask, bool loadMore = false)
        {
            // Callers pass a task already checked by ValidateTaskException and holding results.
            IEnumerable<Location> locations = locationsTask.Result;

            // Fills missing country names from the countries loaded in Initialize by matching the
            // three-letter ISO code; unmatched codes leave the name null. If Initialize has not
            // finished, _countries is null and the name stays null.
            foreach (Location country in locations)
            {
                if (string.IsNullOrEmpty(country.CountryName))
                {
                    country.CountryName = _countries?.FirstOrDefault(x => x.CountryIsoCode3 == country.Address.CountryIsoCode)?.Name;
                }
            }

            // Collection changes are posted to the main thread because this runs on a task
            // continuation thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The first page replaces the collection, which also clears selection; later pages
                // append to the same instance.
                if (!loadMore)
                {
                    GroupedAndFilteredCentres = new ObservableRangeCollection<Location>(locations);
                }
                else
                {
                    GroupedAndFilteredCentres.AddRange(locations, NotifyCollectionChangedAction.Add);
                }

                OnPropertyChanged(nameof(HasMore));
            });
        }

        private void ExecuteOpenSortDialogCommand()
        {
            // The dialog preselects the rule currently in force each time it opens.
            _centreSortFilter.SelectedOption = SelectedSortingRule;
            NavigationService.TryDisplayDialogWithContent<SelectorDialogViewModel>(
                    "thl-filter-fill",
                    "Sort & filter",
                    _centreSortFilter);
        }

        private async Task ExecuteApplyFilterCommand()
        {
            // Closes the dialog before applying; a null choice keeps the current rule, and picking
            // the current rule again triggers no search if SetProperty reports no change.
            await NavigationService.PopDialog();

            if (_centreSortFilter.SelectedOption != null)
            {
                SelectedSortingRule = _centreSortFilter.SelectedOption;
            }
        }

        private void InitializeSort()
        {
            // The lowercased translated word builds the descriptions, e.g. a translation of
            // "Centre" gives "Sort by centre name".
            var centertanslateText = Translator.Translate(AppResources.Centre).ToLowerInvariant();
            var filters = new List<Option>
            {
                new Option("Name", "Name", "Sort by " + centertanslateText + " name"),
                new Option("Id", "Id", "Sort by " + centertanslateText + " number"),
                new Option("Distance", "Distance", "Sort by location - nearest first", isDefault: true)
            };

            _centreSortFilter = new SelectorDialogViewModel(filters, TelemetryEventId.OpenFiltersForCentreSearch);
            _centreSortFilter.ApplyCommand = new AsyncCommand<Option>(async option => await ExecuteApplyFilterCommand().ConfigureAwait(false));

            // Sets the backing field directly so construction does not start a search; the initial
            // rule is whatever the dialog model reports as selected.
            _selectedSortingRule = _centreSortFilter.SelectedOption;
        }

        /// <summary>
        /// Returns null when the geolocator yields nothing or throws; the exception is sent to
        /// telemetry, not rethrown.
        /// </summary>
        private async Task<Position> GetUserPosition()
        {
            try
            {
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium);
                Xamarin.Essentials.Location userLocation = await _geolocator.GetUserLocation(request).ConfigureAwait(false);

                if (userLocation != null)
                {
                    return new Position(userLocation.Latitude, userLocation.Longitude);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }

            return null;
        }
    }
}
