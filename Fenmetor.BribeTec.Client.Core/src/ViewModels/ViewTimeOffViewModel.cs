/*
 * Shows the user's time-off requests grouped by year, newest first, and pages more from the
 * server. Each load first shows requests from the local API service. It then pulls further pages
 * through a VirtualizedDataSource backed by the manager service while the network is up. Every
 * request is split into one entry per day before it is stored. The entitlement unit type is loaded
 * before requests, because grouping reads it to label each entry in days or hours. A refresh
 * rebuilds the data source and replaces the accumulated list, while load-more appends to it. A
 * network-enabled message also triggers load-more.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class ViewTimeOffViewModel : BaseViewModel
    {
        private const int DefaultPageSize = 50;

        #region Private fields

        private readonly IApiService _localService;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Pager over the manager service; replaced on every first load or refresh, so a refresh
        /// restarts from the first page.
        /// </summary>
        private VirtualizedDataSource<AbsenceRequest> _sourceDictionary;
        /// <summary>
        /// All server entries fetched so far since the last refresh; grouping is rebuilt from this
        /// whole list each time.
        /// </summary>
        private List<AbsenceRequest> _timeOffRequests = new List<AbsenceRequest>();
        private List<ListGroupAbsenceRequest> _groupedTimeOffRequests = new List<ListGroupAbsenceRequest>();
        private bool _isRefreshing = false;
        /// <summary>
        /// Unit for entitlement lengths: "D" labels entries in days, any other value in hours.
        /// </summary>
        private string _unitType;
        private bool _initialized;
        /// <summary>
        /// Cached page size; null until PageSize is first read.
        /// </summary>
        private int? _pageSize;

        #endregion

        public ViewTimeOffViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService localApiService,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translatorService,
            IConfiguration configuration,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            _localService = localApiService;
            _configuration = configuration;

            Title = Translator.Translate("TimeOffTitle");

            Category = CategoryType.Host;

            // The handler is marshalled to the main thread because it updates bound properties and
            // commands.
            MessagingCenter.Subscribe<Manager, bool>(this, "NetworkConnectionEnabled",
                (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(async () => await LoadMoreTimeOffRequests(false));
                });

            BookTimeOffCommand = new AsyncCommand(ExecuteBookTimeOffCommand);
            // Refresh is disabled while busy; SetIsBusy re-evaluates this predicate.
            LoadTimeOffRequestsCommand = new AsyncCommand(async () => await LoadMoreTimeOffRequests(true),
                () => !IsBusy);
            LoadMoreTimeOffRequestsCommand = new AsyncCommand(async () => await LoadMoreTimeOffRequests(false));
        }

        #region Properties

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewTimeOffLoad;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ViewTimeOff;

        public List<ListGroupAbsenceRequest> GroupedTimeOffRequests
        {
            get => _groupedTimeOffRequests;
            // Both dependent properties are derived from the groups, so they are re-raised on
            // every assignment.
            private set
            {
                SetProperty(ref _groupedTimeOffRequests, value);
                OnPropertyChanged(nameof(IsAnyTimeOffRequest));
                OnPropertyChanged(nameof(HasMoreTimeOffRequests));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool HasMoreTimeOffRequests
        {
            get
            {
                if (!ManagerService.NetworkAvailable)
                {
                    return false;
                }

                // A first page shorter than the page size means the server had nothing more, e.g.
                // 30 entries with a page size of 50. If the list is null, the comparison is false
                // and the check falls through.
                if (_timeOffRequests?.Count < PageSize)
                {
                    return false;
                }

                return !_sourceDictionary.IsEndReached;
            }
        }

        public bool IsAnyTimeOffRequest => GroupedTimeOffRequests.Any();

        public AsyncCommand LoadTimeOffRequestsCommand { get; }

        public AsyncCommand BookTimeOffCommand { get; }

        public AsyncCommand LoadMoreTimeOffRequestsCommand { get; }

        private int PageSize
        {
            get
            {
                if (_pageSize != null)
                {
                    return _pageSize.Value;
                }

                // A missing or non-numeric "pageSize" setting falls back to 50; the result is
                // cached so the configuration is read once.
                _pageSize = int.TryParse(_configuration.GetString("pageSize"), out var val) ? val : DefaultPageSize;
                return _pageSize.Value;
            }
        }

        #endregion

        #region Public methods

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters);

            // Going back keeps the list already shown instead of reloading and losing scrolled
            // pages.
            if (navigationParameters.NavigationMode != NavigationMode.Back)
            {
                // Must complete before requests load so GroupAbsenceRequests labels entries with
                // the right unit.
                await LoadEntitlementsUnitType();
                await LoadMoreTimeOffRequests(false);
            }
        }

        #endregion

        #region Private methods

        protected override async Task SetIsBusy(bool busy)
        {
            await base.SetIsBusy(busy);
            LoadTimeOffRequestsCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Flattens each request into per-day entries via SplitPerDay; a null response yields null,
        /// which grouping treats as empty.
        /// </summary>
        private static async Task<IEnumerable<AbsenceRequest>> GetEmployeeAbsenceRequestsInternal(
            IApiService apiService, Continuation token)
        {
            var absenceRequests = await apiService.GetEmployeeAbsenceRequests(token);
            return absenceRequests?.SelectMany(request => AbsenceRequestHelper.SplitPerDay(request));
        }

        /// <summary>
        /// The refresh flag selects between a pull-to-refresh, which replaces the list, and an
        /// append of the next page.
        /// </summary>
        private async Task LoadMoreTimeOffRequests(bool refresh)
        {
            if (refresh)
            {
                await SetIsBusy(true);
                _initialized = false;
                IsRefreshing = true;
            }

            if (!_initialized)
            {
                // The data source is given the page size and a page loader that receives a
                // continuation token.
                _sourceDictionary = new VirtualizedDataSource<AbsenceRequest>(token =>
                        GetEmployeeAbsenceRequestsInternal(ManagerService, token),
                    PageSize);

                _timeOffRequests = new List<AbsenceRequest>();
                // Local requests, loaded with no continuation token, are shown at once while the
                // server page is fetched.
                var localTimeOffRequests = await GetEmployeeAbsenceRequestsInternal(_localService, null);
                GroupedTimeOffRequests = GroupAbsenceRequests(localTimeOffRequests);
                _initialized = true;
            }

            // Offline or past the last page, no server call is made, but HasMoreTimeOffRequests is
            // still re-raised below.
            if (!_sourceDictionary.IsEndReached && ManagerService.NetworkAvailable)
            {
                await SetIsBusy(true);

                try
                {
                    var timeOffRequests = await _sourceDictionary.GetMoreAsync();

                    if (timeOffRequests != null && timeOffRequests.Any())
                    {
                        UpdateGroupedTimeOffRequests(timeOffRequests, refresh);
                    }
                }
                catch (Exception e)
                {
                    await TelemetryService.TrackError(e);
                }

                await SetIsBusy(false);
            }

            OnPropertyChanged(nameof(HasMoreTimeOffRequests));
            if (refresh)
            {
                await SetIsBusy(false);
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Copies the page, then either replaces the accumulated list (refresh) or appends to it,
        /// and regroups everything.
        /// </summary>
        private void UpdateGroupedTimeOffRequests(IEnumerable<AbsenceRequest> requests, bool refresh)
        {
            var timeOffRequests = new ConcurrentBag<AbsenceRequest>();
            foreach (var request in requests)
            {
                timeOffRequests.Add(request);
            }

            if (refresh)
            {
                _timeOffRequests = timeOffRequests.ToList();
            }
            else
            {
                _timeOffRequests.AddRange(timeOffRequests.ToList());
            }

            GroupedTimeOffRequests = GroupAbsenceRequests(_timeOffRequests);
        }

        /// <summary>
        /// Groups by start year, with years in descending order and entries within a year by
        /// descending start date. A year Y group gets the key "Y" and the second value "YearY".
        /// Each entry's AbsenceRequestLength is rebuilt as the reason message plus its length.
        /// Every request needs a StartDate because .Value is read directly.
        /// </summary>
        private List<ListGroupAbsenceRequest> GroupAbsenceRequests(IEnumerable<AbsenceRequest> absenceRequests)
        {
            var groupedItems = new List<ListGroupAbsenceRequest>();

            if (absenceRequests != null && absenceRequests.Any())
            {
                var yearIndexes = absenceRequests
                    .OrderByDescending(x => x.StartDate.Value.Year)
                    .Select(x => x.StartDate.Value.Year);

                foreach (var year in yearIndexes.Distinct().ToList())
                {
                    var group = new ListGroupAbsenceRequest(year.ToString(), "Year" + year.ToString());

                    var yearAbsenceRequests = absenceRequests
                        .Where(x => x.StartDate.Value.Year == year)
                        .OrderByDescending(i => i.StartDate);

                    foreach (var absenceRequest in yearAbsenceRequests)
                    {
                        var unitType = new EmployeeTimeOffSummary { UnitType = _unitType };

                        // With unit "D", a reason message plus 1 total day gives "<reason> (1
                        // day)"; otherwise 8 total hours gives "<reason> (8 hours)".
                        absenceRequest.AbsenceRequestLength = absenceRequest.ReasonMessage + " (" +
                            (unitType.UnitType == "D"
                                ? absenceRequest.TotalDays + " day)"
                                : absenceRequest.TotalHours + " hours)");

                        group.Add(absenceRequest);
                    }

                    if (group.Count > 0)
                    {
                        groupedItems.Add(group);
                    }
                }
            }

            return groupedItems;
        }

        /// <summary>
        /// Prefers a "VAC" entitlement whose date range includes today and otherwise falls back to
        /// the first entitlement. The unit is "D" when none exists or its unit is blank.
        /// </summary>
        private async Task LoadEntitlementsUnitType()
        {
            var localEntitlements = await _localService.GetEntitlements(DateTime.Today, 0, 1);

            var defaultEntitlement = localEntitlements?.FirstOrDefault(x =>
                                         x.Type == "VAC" && DateTime.Today >= x.StartDate && DateTime.Today <=
                                         x.EndDate) ??
                                     localEntitlements?.FirstOrDefault();

            _unitType = !string.IsNullOrWhiteSpace(defaultEntitlement?.UnitType)
                ? defaultEntitlement.UnitType
                : "D";
        }

        #endregion

        #region Commands

        private async Task ExecuteBookTimeOffCommand()
        {
            await NavigationService.NavigateAsync<BookTimeOffViewModel>();
        }

        #endregion
    }
}
