/*
 * Drives the help search page: text typed into Filter is debounced and sent to the help service,
 * and the suggestions fill Workflows for display. Results are loaded when NavigationItem changes
 * and again after each pause in typing. A version counter and a filter snapshot both discard
 * answers that newer input has overtaken. Picking an entry navigates to
 * GlobalSearchResultViewModel with that entry and then clears the selection. The handler is
 * attached to the view model's own PropertyChanged, so setting properties here can trigger it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.GlobalSearch
{
    public class GlobalSearchViewModel : BaseViewModel
    {
        private readonly IGlobalHelpService _globalHelpService;
        private ObservableCollection<SearchEntry> _workflows;
        private SearchEntry _selectedItem;
        private string _filter;
        /// <summary>
        /// Debounce delay in milliseconds, passed to Task.Delay.
        /// </summary>
        private const int FilterWaitPeriod = 500;
        /// <summary>
        /// Guards against opening a second result page while one navigation is still being awaited.
        /// </summary>
        private bool _isTicketDescriptionOpeningInProgress;
        /// <summary>
        /// Incremented by each DelayedSearch; a search runs only if no newer one started during its
        /// wait.
        /// </summary>
        private int _searchVersion;

        #region ctor

        public GlobalSearchViewModel(INavigationService navigationService, INavigationStore navigationStore,
            IApiService apiService, IToastMessageHelper toastMessageHelper, IGlobalHelpService globalHelpService, ITelemetryService telemetryService, IDialogService dialogService)
            : base(navigationService, navigationStore, apiService, toastMessageHelper, null, telemetryService, dialogService)
        {
            Title = "Help";
            Category = CategoryType.Help;
            _globalHelpService = globalHelpService;
            PropertyChanged += WorkflowSelectionViewModelPropertyChanged;
        }

        #endregion

        #region TelemetryEvents

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.GlobalSearchPageVisited;

        #endregion

        #region properties

        /// <summary>
        /// Recomputed on every read; its change notice is raised only from the Workflows setter.
        /// </summary>
        public bool IsCollectionEmpty => Workflows == null || !Workflows.Any();
        
        public SearchEntry SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }
        
        public ObservableCollection<SearchEntry> Workflows
        {
            get => _workflows;
            set
            {
                SetProperty(ref _workflows, value);
                OnPropertyChanged(nameof(IsCollectionEmpty));
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
                // Every keystroke starts a new delayed search; only the latest one runs after the wait.
                InitializedSearch = DelayedSearch();
            }
        }

        internal Task Initialized { get; set; }

        internal Task InitializedSearch { get; set; }

        #endregion

        #region methods

        private async Task DelayedSearch()
        {
            // Example: typing "a", "ab", "abc" within 500 ms gives versions 1, 2 and 3; the first
            // two wake to find the counter at 3 and return, so only "abc" is searched.
            var version = ++_searchVersion;
            await Task.Delay(FilterWaitPeriod).ConfigureAwait(false);
            if (version != _searchVersion)
            {
                return;
            }
            // One- and two-character filters skip the search, while an empty filter still calls
            // AssignWorkflows, which then leaves Workflows as it is; telemetry records the filter
            // in every case that passes the version check.
            if (string.IsNullOrEmpty(Filter) || Filter.Length >= 3)
            {
                await AssignWorkflows().ConfigureAwait(false);
            }
            
            TelemetryService.TrackActionEvent(new SearchTextGeneralTelemetryAction(Filter));
        }
        
        private async void WorkflowSelectionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(BaseViewModel.NavigationItem)))
            {
                await GetWorkflows().ConfigureAwait(false);
            }
            else if (e.PropertyName.Equals(nameof(SelectedItem)) && SelectedItem != null && !_isTicketDescriptionOpeningInProgress)
            {
                _isTicketDescriptionOpeningInProgress = true;
                var navParams = new NavigationParameters
                {
                    { "SelectedItemSearchEntry", SelectedItem }
                };

                // Setting SelectedItem to null afterwards raises this handler again, but the null
                // check stops it from navigating a second time.
                await NavigationService.NavigateAsync<GlobalSearchResultViewModel>(navParams);
                SelectedItem = null;
                _isTicketDescriptionOpeningInProgress = false;
            }
        }

        private async Task GetWorkflows()
        {
            // Stores the load task in Initialized rather than awaiting it, so this method returns
            // without waiting for the load to finish.
            Initialized = AssignWorkflows();
        }

        private async Task AssignWorkflows()
        {
            SetIsBusy(true);
            // Snapshots Filter so that, after the service call, results for older text can be
            // detected and dropped.
            var filter = Filter;
            if (!string.IsNullOrEmpty(filter))
            {
                var searchResults = await _globalHelpService.GetSuggestions(filter);
                if (filter != Filter)
                {
                    SetIsBusy(false);
                    return;
                }

                // A null answer becomes an empty collection, so IsCollectionEmpty reports true
                // instead of the old list staying on screen.
                Workflows = searchResults != null
                    ? new ObservableCollection<SearchEntry>(searchResults)
                    : new ObservableCollection<SearchEntry>();
            }

            SetIsBusy(false);
        }

        #endregion
    }
}
