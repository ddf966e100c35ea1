/*
 * Loads tickets from the Dynamics and Samanage ticket sources through seven paged
 * VirtualizedDataSource instances and sorts them into open, closed and recently resolved lists for
 * a Xamarin.Forms view. Arriving at the page, searching, applying a date filter or removing one
 * rebuilds every data source and clears the lists. Load-more asks each source that has not reached
 * its end for its next page, all in parallel, and merges the results into the existing lists
 * without duplicates by ReferenceId. The search text in Filter and the dates in _dateFilter are
 * read by every fetch callback, so they must be set before a reload starts. Collection changes are
 * posted to the main thread, and subclasses supply the actual queries through RetrieveCrmTickets
 * and RetrieveSamanageTickets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets
{
    /// <summary>
    /// Base view model for the all-tickets screen. Subclasses run the backend queries and may
    /// override how tickets are classified, grouped and titled.
    /// </summary>
    public abstract class ViewAllTicketsBaseViewModel : BaseViewModel
    {
        private readonly IConfiguration _configuration;
        private readonly IDeviceHelper _deviceHelper;
        /// <summary>
        /// A single instance is created in the constructor and kept for the view model's lifetime.
        /// Its dates feed every fetch, and its filter chips are copied into AppliedFilters on each
        /// reset.
        /// </summary>
        private readonly DateFilterViewModel _dateFilter;

        private string _filter;

        private List<Ticket> _openTickets;
        private List<Ticket> _closedTickets;
        private List<Ticket> _resolvedTickets;

        private int _selectedSection;
        /// <summary>
        /// Null until PageSize is first read. It then holds the parsed configuration value, so the
        /// setting is read only once.
        /// </summary>
        private int? _pageSize;

        /// <summary>
        /// Set by TryCancelOperation right after the token source is cancelled and disposed. It
        /// stops a second cancel, and LoadDataForAllSourcesAsync reads it before its cancellation
        /// check.
        /// </summary>
        private bool _isOperationCancelled;

        private Ticket _selectedServiceRequestItem;

        private ObservableCollection<Filter> _appliedFilters;
        /// <summary>
        /// Null until the first reset load. It is replaced as a whole on every reset and reused
        /// unchanged by load-more, so paging continues where each source stopped.
        /// </summary>
        private List<VirtualizedDataSource<Ticket>> _allTicketsDataSources;

        /// <summary>
        /// The two URL templates are read from configuration on first use and then cached. Each is
        /// a string.Format pattern with a {0} slot.
        /// </summary>
        private string _dynamicsCRMTicketUrl;
        private string _samanageTicketUrl;

        protected ViewAllTicketsBaseViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IFormatSourceFactory formatSourceFactory,
            IConfiguration configuration,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IDeviceHelper deviceHelper)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            _configuration = configuration;
            _deviceHelper = deviceHelper;
            Title = Translator.Translate("ViewAllTickets");

            //Initialize the date filter
            _dateFilter = new DateFilterViewModel(formatSourceFactory, Translator);
            // The dialog's Apply button is enabled only while both date fields are valid.
            // Executing it closes the dialog and reloads all sources.
            _dateFilter.ApplyCommand = new AsyncCommand(ExecuteApplyFilterCommand, () => CanExecuteApply);

            OpenFilterDialogCommand = new Command(ExecuteOpenFilterDialogCommand);
            RemoveFilterCommand = new Command<Filter>(async (Filter filter) => await ExecuteRemoveFilterCommand(filter).ConfigureAwait(false));
            SearchTicketsCommand = new Command(async () => await ExecuteSearchRequestsCommand().ConfigureAwait(false));

            // Load-more is disabled while busy. SetIsBusy re-evaluates this predicate whenever the
            // busy state changes.
            LoadMoreCommand = new AsyncCommand(ExecuteLoadMoreCommand, () => IsBusy == false);
            SelectTicketCommand = new Command<Ticket>(ExecuteSelectTicketCommand);

            AddTicketCommand = new Command(async () => await ExecuteAddTicketCommand().ConfigureAwait(false));
            // Enabled only while a ticket is selected. The SelectedTicket setter calls
            // ChangeCanExecute so the button follows selection changes.
            ShowDetailsCommand = new AsyncCommand(ExecuteShowDetailsCommand, () => SelectedTicket != null);
            NavigateToLogTaskMenuCommand = new AsyncCommand(ExecuteNavigateToLogTaskMenuCommand, () => IsLogTaskMenuAvailable);
            // Cancelled and disposed by TryCancelOperation when the user navigates away.
            // LoadDataForAllSourcesAsync checks its token before queuing each source.
            CancellationTokenSource = new CancellationTokenSource();
        }

        public AsyncCommand NavigateToLogTaskMenuCommand { get; }

        public AsyncCommand ShowDetailsCommand { get; }

        public Command<Ticket> SelectTicketCommand { get; }

        public Command AddTicketCommand { get; }

        public Command SearchTicketsCommand { get; }

        public AsyncCommand LoadMoreCommand { get; }

        public Command OpenFilterDialogCommand { get; }

        public Command<Filter> RemoveFilterCommand { get; }

        public override TelemetryEventId TelemetryEventId
        {
            get { return TelemetryEventId.Default; }
        }

        /// <summary>
        /// The log-task menu command can execute only in the Core category.
        /// </summary>
        public bool IsLogTaskMenuAvailable => Category == CategoryType.Core;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.TicketsView;

        public ObservableCollection<Filter> AppliedFilters
        {
            get
            {
                return _appliedFilters;
            }

            set
            {
                SetProperty(ref _appliedFilters, value);
            }
        }

        /// <summary>
        /// The selected ticket in the list. Assigning the ticket that is already selected clears
        /// the selection, so a second tap on a row deselects it.
        /// </summary>
        public Ticket SelectedTicket
        {
            get
            {
                return _selectedServiceRequestItem;
            }

            private set
            {
                // The previous ticket's IsSelected is cleared before the field changes. At most
                // one ticket then carries IsSelected = true.
                if (_selectedServiceRequestItem != null)
                {
                    _selectedServiceRequestItem.IsSelected = false;
                }

                SetProperty(ref _selectedServiceRequestItem, value == _selectedServiceRequestItem ? null : value);

                if (_selectedServiceRequestItem != null)
                {
                    _selectedServiceRequestItem.IsSelected = true;
                }

                // Null-conditional, because the Open/Closed setters can call this setter before
                // ShowDetailsCommand is assigned in the constructor.
                ShowDetailsCommand?.ChangeCanExecute();
            }
        }

        public int SelectedSection
        {
            get
            {
                return _selectedSection;
            }

            set
            {
                SetProperty(ref _selectedSection, value);
            }
        }

        /// <summary>
        /// Open tickets, kept in ascending CreatedDate order by LoadDataForAllSourcesAsync.
        /// Replacing the list clears the selection.
        /// </summary>
        public List<Ticket> OpenTickets
        {
            get { return _openTickets; }
            set
            {
                if (SetProperty(ref _openTickets, value))
                {
                    _openTickets = value;
                    SelectedTicket = null;
                }
            }
        }

        /// <summary>
        /// Closed tickets that are neither open nor resolved within the last seven days. Replacing
        /// the list clears the selection.
        /// </summary>
        public List<Ticket> ClosedTickets
        {
            get { return _closedTickets; }
            set
            {
                if (SetProperty(ref _closedTickets, value))
                {
                    SelectedTicket = null;
                }
            }
        }

        /// <summary>
        /// Tickets resolved or closed within the last seven days, as decided by
        /// GetIsTicketFromLastSevenDays. Assigning the same reference does nothing. A new list only
        /// swaps the reference and clears the selection; ResetAllTicketsCollections raises the
        /// notifications for the properties built from it.
        /// </summary>
        public List<Ticket> ResolvedTickets
        {
            get { return _resolvedTickets; }
            set
            {
                if (_resolvedTickets == value)
                {
                    return;
                }

                _resolvedTickets = value;
                SelectedTicket = null;
            }
        }

        /// <summary>
        /// With no ManagerService, the null-conditional yields null, and "?? true" turns that into
        /// "no more". An offline device also returns false. Otherwise this is true while any source
        /// has not reached its end, for example one unfinished source out of seven.
        /// </summary>
        public bool HasMore
        {
            get
            {
                if (!ManagerService?.NetworkAvailable ?? true)
                {
                    return false;
                }

                return _allTicketsDataSources != null && _allTicketsDataSources.Any(k => !k.IsEndReached);
            }
        }

        /// <summary>
        /// Combined flag for the load-more UI. It is re-raised by SetIsBusy and by
        /// ResetAllTicketsCollections.
        /// </summary>
        public bool CanLoadMore
        {
            get { return (IsBusy == false && HasMore); }
        }

        /// <summary>
        /// Returns an empty group list until both OpenTickets and ResolvedTickets exist, so the
        /// view never groups a half-initialized state.
        /// </summary>
        public List<TicketTeamCategory> OpenTicketsGroupped
        {
            get
            {
                if (OpenTickets == null)
                {
                    return new List<TicketTeamCategory>();
                }

                if (ResolvedTickets == null)
                {
                    return new List<TicketTeamCategory>();
                }

                return GetOpenTicketsGroupped();
            }
        }

        public string Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                SetProperty(ref _filter, value);
            }
        }

        /// <summary>
        /// Both date validators must be valid. An empty or unparseable date on either side keeps
        /// Apply disabled.
        /// </summary>
        public bool CanExecuteApply
        {
            get
            {
                return _dateFilter.FromDateValidatable.IsValid && _dateFilter.ToDateValidatable.IsValid;
            }
        }

        /// <summary>
        /// Count shown for the grouped view: open plus resolved tickets. If either list is null,
        /// the lifted sum is null and the result is 0. For example, 5 open and 2 resolved give 7,
        /// while open null and resolved 2 give 0.
        /// </summary>
        public int OpenTicketsGrouppedCount
        {
            get
            {
                var actionsCount = OpenTickets?.Count + ResolvedTickets?.Count;
                return actionsCount ?? 0;
            }
        }

        /// <summary>
        /// Page size for every data source and continuation. It is parsed from the
        /// "ticketsPageSize" setting on first access, and int.Parse throws if the setting is not a
        /// whole number.
        /// </summary>
        protected int PageSize
        {
            get
            {
                if (!_pageSize.HasValue)
                {
                    _pageSize = int.Parse(_configuration.GetString("ticketsPageSize"));
                }

                return _pageSize.Value;
            }
        }

        /// <summary>
        /// Private setter, so subclasses can read the token but cannot swap the source.
        /// </summary>
        protected CancellationTokenSource CancellationTokenSource { get; private set; }

        private string DynamicsCrmTicketUrl
        {
            get
            {
                if (_dynamicsCRMTicketUrl == null)
                {
                    _dynamicsCRMTicketUrl = _configuration.GetString("dynamicsCrmTicketUrl");
                }

                return _dynamicsCRMTicketUrl;
            }
        }

        private string SamanageTicketUrl
        {
            get
            {
                if (_samanageTicketUrl == null)
                {
                    _samanageTicketUrl = _configuration.GetString("samanageTicketUrl");
                }

                return _samanageTicketUrl;
            }
        }

        /// <summary>
        /// When returning to the page by back navigation, the lists keep their content unless a
        /// subclass's GetShouldReloadDataOnNavigatedBack returns true. Any other arrival clears the
        /// lists, refreshes the context for the category and reloads from fresh data sources.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            if (navigationParameters.NavigationMode == Fenmetor.BribeTec.Common.Navigation.NavigationMode.Back &&
                !await GetShouldReloadDataOnNavigatedBack().ConfigureAwait(false))
            {
                return;
            }

            // The clear is posted to the main thread, so it can run after the awaits below have
            // started. LoadDataForAllSourcesAsync with true posts the same clear again before
            // merging.
            Device.BeginInvokeOnMainThread(() =>
            {
                ResetAllTicketsCollections();
                AppliedFilters = _dateFilter.GetFilters().ToObservableCollection();
            });

            Context = await GetCachedContext(Category).ConfigureAwait(false);
            await LoadDataForAllSourcesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Any in-flight load is cancelled before the base navigation logic decides whether leaving
        /// is allowed.
        /// </summary>
        public override Task<bool> OnNavigatingAway()
        {
            TryCancelOperation();
            return base.OnNavigatingAway();
        }

        /// <summary>
        /// Decides membership of the recently-resolved list. Cutoff is UTC midnight today minus
        /// seven days: at 15:00 UTC the cutoff is midnight seven days back, so a ticket resolved
        /// six days and twenty hours ago still counts. Dynamics tickets count when their status is
        /// Resolved or Id4000 and ResolvedDate is after the cutoff. Samanage tickets count when
        /// Closed and ClosedDate is after the cutoff. Any other source returns false.
        /// </summary>
        public virtual bool GetIsTicketFromLastSevenDays(Ticket ticket)
        {
            var today = DateTime.UtcNow.Date;
            var resolvedDate = today.AddDays(-7);

            if (ticket.TicketSource == TicketSource.Dynamics)
            {
                return
                    (ticket?.Status == TicketStatus.Resolved || ticket?.Status == TicketStatus.Id4000) &&
                    ticket?.ResolvedDate > resolvedDate;
            }
            else if (ticket.TicketSource == TicketSource.Samanage)
            {
                return
                    ticket?.Status == TicketStatus.Closed &&
                    ticket?.ClosedDate > resolvedDate;
            }

            return false;
        }

        /// <summary>
        /// Fetches the next page from one source and never throws. A source at its end, a null page
        /// and an exception (reported to telemetry) all yield an empty sequence, so one failing
        /// source does not fail Task.WhenAll in the loader.
        /// </summary>
        protected static async Task<IEnumerable<Ticket>> TryLoadMoreDataFromVirtualizedDataSource(VirtualizedDataSource<Ticket> dataSource)
        {
            if (dataSource.IsEndReached)
            {
                return Enumerable.Empty<Ticket>();
            }

            try
            {
                var newData = await dataSource.GetMoreAsync().ConfigureAwait(false);

                if (newData == null)
                {
                    return Enumerable.Empty<Ticket>();
                }

                return newData;
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                return Enumerable.Empty<Ticket>();
            }
        }

        /// <summary>
        /// Hook for back navigation. The base returns false, so by default the page keeps its lists
        /// when the user returns to it.
        /// </summary>
        protected virtual async Task<bool> GetShouldReloadDataOnNavigatedBack()
        {
            return false;
        }

        /// <summary>
        /// Lower bound for the older closed and resolved queries. Null by default, which passes no
        /// lower bound to those queries.
        /// </summary>
        protected virtual DateTime? GetMinClosedDate()
        {
            return null;
        }

        /// <summary>
        /// Builds the seven paged sources used by one load cycle: four Dynamics and three Samanage,
        /// in that order. Each lambda calls a fetch callback with the continuation token the source
        /// passes in. Filter and the date filter are read only when a page is fetched, not when the
        /// sources are built.
        /// </summary>
        protected List<VirtualizedDataSource<Ticket>> GetAllDataSources()
        {
            var openTicketsStatuses = new[]
            {
                TicketStatus.InProgress,
                TicketStatus.OnHold,
                TicketStatus.InProgressUpdateCase,
                TicketStatus.Merged,
                TicketStatus.UpdatedByCentre,
                TicketStatus.InProgressWithCentre,
                TicketStatus.Id7000,
                TicketStatus.Id1000,
                TicketStatus.Id2000,
                TicketStatus.Id3000,
                TicketStatus.Id6000,
                TicketStatus.Id8000,
            };

            var resolvedTicketStatuses = new[]
            {
                TicketStatus.Resolved,
                TicketStatus.Id4000,
            };

            var closedTicketsStatuses = new[]
            {
                TicketStatus.Cancelled,
                TicketStatus.ClosedByCentre,
                TicketStatus.Id5000,
                TicketStatus.Id9000
            };

            // Seven-day cutoff at UTC midnight. It splits resolved tickets into recent ones, from
            // the cutoff onward, and older ones, up to the cutoff.
            var today = DateTime.UtcNow.Date;
            var resolvedDate = today.AddDays(-7);

            // Open Dynamics tickets, newest created first.
            VirtualizedDataSource<Ticket> openTicketsCrmDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveCrmTicketsDataSourceFetchCallBack(
                            openTicketsStatuses,
                            QueryOrder.Descending,
                            token).ConfigureAwait(false),
                        PageSize);

            // Dynamics tickets with Resolved or Id4000 status whose resolved date is on or after
            // the cutoff, newest resolved first. These feed the recently-resolved list.
            VirtualizedDataSource<Ticket> resolvedTicketsByResolvedDataDynamicsDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveCrmTicketsDataSourceFetchCallBack(
                            resolvedTicketStatuses,
                            order: null,
                            continuationToken: token,
                            resolvedDateFrom: resolvedDate,
                            resolvedDateQueryOrder: QueryOrder.Descending).ConfigureAwait(false),
                        PageSize);

            // Dynamics tickets with closed statuses, bounded below only by GetMinClosedDate.
            VirtualizedDataSource<Ticket> closedTicketsWithoutResolvedDataDynamicsDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveCrmTicketsDataSourceFetchCallBack(
                            closedTicketsStatuses,
                            order: null,
                            continuationToken: token,
                            resolvedDateFrom: GetMinClosedDate(),
                            resolvedDateQueryOrder: QueryOrder.Descending).ConfigureAwait(false),
                        PageSize);

            // Dynamics tickets with resolved statuses whose resolved date lies between
            // GetMinClosedDate and the cutoff. These are resolved too long ago to count as recent,
            // so the loader files them under closed.
            VirtualizedDataSource<Ticket> closedTicketsWithResolvedDataDynamicsDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveCrmTicketsDataSourceFetchCallBack(
                            resolvedTicketStatuses,
                            order: null,
                            continuationToken: token,
                            resolvedDateFrom: GetMinClosedDate(),
                            resolvedDateTo: resolvedDate,
                            resolvedDateQueryOrder: QueryOrder.Descending).ConfigureAwait(false),
                        PageSize);

            var allDynamicsDataSources = new List<VirtualizedDataSource<Ticket>>
            {
                openTicketsCrmDataSource,
                resolvedTicketsByResolvedDataDynamicsDataSource,
                closedTicketsWithoutResolvedDataDynamicsDataSource,
                closedTicketsWithResolvedDataDynamicsDataSource
            };

            // The cutoff is recomputed for the Samanage sources with the same rule as above.
            today = DateTime.UtcNow.Date;
            var closedDate = today.AddDays(-7);

            // Every Samanage ticket whose state is not Closed, newest first. DistinctBy on
            // ReferenceId removes any ticket that two sources return when they are merged.
            VirtualizedDataSource<Ticket> closedTicketsClosedBeforelast7DaysDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveSamanageTicketsDataSourceFetchCallBack(
                            TicketStatus.Closed,
                            QueryOrder.Descending,
                            ODataQueryOperator.NotEquals,
                            token)
                            .ConfigureAwait(false),
                        PageSize);

            // Samanage tickets in the Closed state whose closed date falls before the seven-day
            // cutoff.
            VirtualizedDataSource<Ticket> closedTicketsWithoutClosedDataDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveSamanageTicketsDataSourceFetchCallBack(
                            TicketStatus.Closed,
                            null,
                            ODataQueryOperator.Equals,
                            token,
                            closedDateFrom: GetMinClosedDate(),
                            closedDateTo: closedDate,
                            closedDateQueryOrder: QueryOrder.Descending).ConfigureAwait(false),
                        PageSize);

            // Samanage tickets in the Closed state whose closed date is within the last seven
            // days.
            VirtualizedDataSource<Ticket> closedTicketsWithClosedDataDataSource = new VirtualizedDataSource<Ticket>(
                        async (token) =>
                        await RetrieveSamanageTicketsDataSourceFetchCallBack(
                            TicketStatus.Closed,
                            null,
                            ODataQueryOperator.Equals,
                            token,
                            closedDateFrom: closedDate,
                            closedDateQueryOrder: QueryOrder.Descending).ConfigureAwait(false),
                        PageSize);

            var allSamanageDataSources = new List<VirtualizedDataSource<Ticket>>
            {
                closedTicketsClosedBeforelast7DaysDataSource,
                closedTicketsWithoutClosedDataDataSource,
                closedTicketsWithClosedDataDataSource
            };

            // Dynamics sources come first, then Samanage. The loader's DistinctBy keeps the first
            // copy of a duplicate ReferenceId, so this order decides which copy survives within
            // one page batch.
            var result = new List<VirtualizedDataSource<Ticket>>(allDynamicsDataSources);
            result.AddRange(allSamanageDataSources);
            return result;
        }

        /// <summary>
        /// The three group titles are virtual so subclasses can relabel the groups built in
        /// GetOpenTicketsGroupped.
        /// </summary>
        protected virtual string GetMyTeamGroupTitle()
        {
            return Translator.Translate("LblTeamTickets");
        }

        protected virtual string GetTicketsFromLastSevenDaysTitle()
        {
            return Translator.Translate("TicketsResolvedInLastSevenDays");
        }

        protected virtual string GetTheirsTeamGroupTitle()
        {
            return Translator.Translate("LblOtherTickets");
        }

        /// <summary>
        /// Opens the selected ticket in the external browser and records telemetry. Tickets from
        /// any other source, or no selection, do nothing.
        /// </summary>
        protected async Task ExecuteShowDetailsCommand()
        {
            if (SelectedTicket == null)
            {
                return;
            }

            var url = string.Empty;

            if (SelectedTicket.TicketSource == TicketSource.Dynamics)
            {
                // The Dynamics template receives CaseId wrapped in braces and URL-encoded. A
                // CaseId of abc becomes "%7Babc%7D" in the {0} slot.
                url = string.Format(DynamicsCrmTicketUrl, System.Net.WebUtility.UrlEncode("{" + SelectedTicket.CaseId + "}"));
                await _deviceHelper.OpenUrl(url).ConfigureAwait(false);
                TelemetryService.TrackActionEvent(new LoadIssueDetailsTelemetryAction(SelectedTicket?.CaseId, url, Enum.GetName(typeof(TicketSource), SelectedTicket?.TicketSource)));
            }
            else if (SelectedTicket.TicketSource == TicketSource.Samanage)
            {
                // The Samanage template receives ReferenceId as is, without braces or encoding.
                url = string.Format(SamanageTicketUrl, SelectedTicket.ReferenceId);
                await _deviceHelper.OpenUrl(url).ConfigureAwait(false);
                TelemetryService.TrackActionEvent(new LoadIssueDetailsTelemetryAction(SelectedTicket?.CaseId, url, Enum.GetName(typeof(TicketSource), SelectedTicket?.TicketSource)));
            }
        }

        /// <summary>
        /// Core loader. With resetDataSources true, it posts a clear of the lists and builds new
        /// sources, so paging restarts from the first page. With false, it asks the existing
        /// sources for their next page. Each source is queried in parallel, and the combined
        /// results are classified by status and date, not by the source that returned them. They
        /// are merged into the current lists and posted back to the main thread.
        /// </summary>
        protected virtual async Task LoadDataForAllSourcesAsync(bool resetDataSources)
        {
            await SetIsBusy(true).ConfigureAwait(false);

            if (resetDataSources)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetAllTicketsCollections();
                    AppliedFilters = _dateFilter.GetFilters().ToObservableCollection();
                });

                // Replacing the list drops the old sources and their continuation state.
                _allTicketsDataSources = GetAllDataSources();
            }

            //Load new tickets for all the sources
            var loadingAllTicketsDataSourcesTask = new List<Task<IEnumerable<Ticket>>>();
            foreach (var dataSource in _allTicketsDataSources)
            {
                // Throws OperationCanceledException only while cancellation is requested and the
                // flag from TryCancelOperation is still unset. Sources already queued keep
                // running.
                if (!_isOperationCancelled && CancellationTokenSource.Token.IsCancellationRequested)
                {
                    CancellationTokenSource.Token.ThrowIfCancellationRequested();
                }

                loadingAllTicketsDataSourcesTask.Add(TryLoadMoreDataFromVirtualizedDataSource(dataSource));
            }

            // TryLoadMoreDataFromVirtualizedDataSource never throws, so WhenAll completes, and
            // reading Result below does not block.
            await Task.WhenAll(loadingAllTicketsDataSourcesTask).ConfigureAwait(false);

            var newData = loadingAllTicketsDataSourcesTask.SelectMany(p => p.Result);

            // Existing open tickets come first in the Union, and DistinctBy keeps the first copy
            // per ReferenceId, so an existing ticket wins over a refetched one. The merged list is
            // then re-sorted by CreatedDate, oldest first.
            var openTickets = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(OpenTickets.Union(newData.Where(GetIsTicketOpen)), k => k.ReferenceId).OrderBy(k => k.CreatedDate).ToList();

            // Only the new tickets are sorted before the merge. Existing closed tickets keep their
            // positions, and new ones are appended in descending order of ClosedDate, falling back
            // to ResolvedDate when ClosedDate is DateTime.MinValue.
            var closedTickets = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(ClosedTickets.Union(newData.Where(k => !GetIsTicketOpen(k) && !GetIsTicketFromLastSevenDays(k)).OrderByDescending(k => k.ClosedDate == DateTime.MinValue ? k.ResolvedDate : k.ClosedDate)), k => k.ReferenceId).ToList();
            // Sorted after the merge by ResolvedDate, newest first, falling back to ClosedDate
            // when ResolvedDate is DateTime.MinValue. This covers Samanage tickets, which carry a
            // closed date here.
            var resolvedTickets = Fenmetor.BribeTec.Common.Common.LinqExtensions.DistinctBy(ResolvedTickets.Union(newData.Where(GetIsTicketFromLastSevenDays)), k => k.ReferenceId).OrderByDescending(k => k.ResolvedDate == DateTime.MinValue ? k.ClosedDate : k.ResolvedDate).ToList();

            // The lists are computed on the background thread from OpenTickets, ClosedTickets and
            // ResolvedTickets as they were read above. Only the assignment is posted to the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ResetAllTicketsCollections(openTickets, closedTickets, resolvedTickets);
            });

            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs after the base busy change completes. It refreshes load-more's enabled state and
        /// CanLoadMore on the main thread, because the base update may finish on a background
        /// thread.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadMoreCommand?.ChangeCanExecute();
                    OnPropertyChanged(nameof(CanLoadMore));
                });
            });
        }

        /// <summary>
        /// Looks up the category's navigation items and opens the entry titled "ITHelpdesk" through
        /// NavigationItemViewModel, passed under the "navigationItem" key. If no such entry exists,
        /// nothing happens.
        /// </summary>
        protected virtual async Task ExecuteAddTicketCommand()
        {
            var allNavigationItemsInCurrentCategory = await DataStore.GetItemsAsync(Category.ToString()).ConfigureAwait(false);
            var submitTicketNavigationItem =
                allNavigationItemsInCurrentCategory?.FirstOrDefault(p => p.Title == "ITHelpdesk");

            if (submitTicketNavigationItem != null)
            {
                NavigationParameters navigationParamteres = new NavigationParameters
                {
                    {
                        "navigationItem",
                        submitTicketNavigationItem
                    }
                };
                await NavigationService.NavigateAsync<NavigationItemViewModel>(navigationParamteres);
            }
        }

        /// <summary>
        /// Dynamics tickets are open unless their status is one of the nine listed values, so
        /// Merged counts as not open even though the open-status query requests it. Samanage
        /// tickets are open unless Closed. Tickets from any other source are never open.
        /// </summary>
        protected virtual bool GetIsTicketOpen(Ticket ticket)
        {
            if (ticket.TicketSource == TicketSource.Dynamics)
            {
                var isOpen = !((ticket.Status == TicketStatus.Id4000) ||
                        (ticket.Status == TicketStatus.Id5000) ||
                        (ticket.Status == TicketStatus.Id6000) ||
                        (ticket.Status == TicketStatus.Id9000) ||
                        (ticket.Status == TicketStatus.Merged) ||
                        (ticket.Status == TicketStatus.Cancelled) ||
                        (ticket.Status == TicketStatus.ClosedByCentre) ||
                        (ticket.Status == TicketStatus.Closed) ||
                        ticket.Status == TicketStatus.Resolved);
                return isOpen;
            }
            else if (ticket.TicketSource == TicketSource.Samanage)
            {
                return ticket.Status != TicketStatus.Closed;
            }

            return false;
        }

        /// <summary>
        /// Splits open tickets into the user's-team group and the other group. Dynamics uses Id7000
        /// and InProgressWithCentre, Samanage uses three statuses that ask for the requester's
        /// input, and any other source is never in the team group.
        /// </summary>
        protected virtual bool GetIsTicketInMyTeamGroup(Ticket ticket)
        {
            if (ticket.TicketSource == TicketSource.Dynamics)
            {
                return
                    ticket?.Status == TicketStatus.Id7000 ||
                    ticket?.Status == TicketStatus.InProgressWithCentre;
            }
            else if (ticket.TicketSource == TicketSource.Samanage)
            {
                return
                    ticket?.Status == TicketStatus.AdditionalInfoRequired ||
                    ticket?.Status == TicketStatus.ResolvedPleaseConfirm ||
                    ticket?.Status == TicketStatus.YourResponseRequired;
            }

            return false;
        }

        /// <summary>
        /// Fetch callback for the Dynamics sources. A null continuation means the first page and is
        /// replaced by a new one of PageSize. The search text gets a trailing "*", so an empty or
        /// null Filter becomes "*". Errors go to telemetry and come back as an empty page.
        /// </summary>
        protected async Task<IEnumerable<Ticket>> RetrieveCrmTicketsDataSourceFetchCallBack(
            IEnumerable<TicketStatus> statusReasons,
            QueryOrder? order,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null)
        {
            if (continuationToken == null)
            {
                continuationToken = new Continuation(PageSize);
            }

            try
            {
                // The date filter's ToDate is passed before FromDate to match the parameter order
                // of RetrieveCrmTickets.
                return await RetrieveCrmTickets(
                    Filter + "*",
                    statusReasons,
                    _dateFilter.ToDate,
                    _dateFilter.FromDate,
                    order,
                    continuationToken,
                    resolvedDateFrom: resolvedDateFrom,
                    resolvedDateTo: resolvedDateTo,
                    resolvedDateQueryOrder: resolvedDateQueryOrder).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                return Enumerable.Empty<Ticket>();
            }
        }

        /// <summary>
        /// Fetch callback for the Samanage sources, with the same continuation, "*" suffix and
        /// error handling as the Dynamics callback. The state filter compares against the given
        /// status with the given operator, and the resolved-date order is always Descending.
        /// </summary>
        protected async Task<IEnumerable<Ticket>> RetrieveSamanageTicketsDataSourceFetchCallBack(
            TicketStatus state,
            QueryOrder? order,
            ODataQueryOperator stateQueryOperator,
            Continuation continuationToken,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null)
        {
            if (continuationToken == null)
            {
                continuationToken = new Continuation(PageSize);
            }

            try
            {
                return await RetrieveSamanageTickets(
                    Filter + "*",
                    _dateFilter.ToDate,
                    _dateFilter.FromDate,
                    state,
                    order,
                    stateQueryOperator,
                    continuationToken,
                    resolvedDateQueryOrder: QueryOrder.Descending,
                    closedDateFrom: closedDateFrom,
                    closedDateTo: closedDateTo,
                    closedDateQueryOrder: closedDateQueryOrder).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                return Enumerable.Empty<Ticket>();
            }
        }

        /// <summary>
        /// Implemented by subclasses to run the Dynamics query for one page. The continuation is
        /// never null when called from the callback above.
        /// </summary>
        protected abstract Task<IEnumerable<Ticket>> RetrieveCrmTickets(
            string query,
            IEnumerable<TicketStatus> statuses,
            DateTime? toDate,
            DateTime? fromDate,
            QueryOrder? createDateQueryOrder,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null);

        /// <summary>
        /// Implemented by subclasses to run the Samanage query for one page. The closed-date range
        /// and order come from the data source that called it.
        /// </summary>
        protected abstract Task<IEnumerable<Ticket>> RetrieveSamanageTickets(
            string query,
            DateTime? toDate,
            DateTime? fromDate,
            TicketStatus state,
            QueryOrder? createDateQueryOrder,
            ODataQueryOperator stateQueryOperator,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null);

        /// <summary>
        /// Load-more keeps the current sources so each one continues from its own continuation.
        /// </summary>
        private async Task ExecuteLoadMoreCommand()
        {
            await LoadDataForAllSourcesAsync(false).ConfigureAwait(false);
        }

        private void ExecuteSelectTicketCommand(Ticket ticket)
        {
            SelectedTicket = ticket;
        }

        private void ExecuteOpenFilterDialogCommand()
        {
            // Shows the shared _dateFilter instance in a dialog. Its ApplyCommand, wired in the
            // constructor, closes the dialog and reloads.
            NavigationService.TryDisplayDialogWithContent<DateFilterViewModel>("thl-filter-fill", "Sort & filter", _dateFilter);
        }

        /// <summary>
        /// The filter is removed from _dateFilter before the reload, so the rebuilt sources query
        /// without it and the reset shows the remaining chips.
        /// </summary>
        private async Task ExecuteRemoveFilterCommand(Filter filter)
        {
            _dateFilter.RemoveFilter(filter);
            await LoadDataForAllSourcesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Search reloads from scratch with the current Filter text and records telemetry only for
        /// non-empty text.
        /// </summary>
        private async Task ExecuteSearchRequestsCommand()
        {
            await LoadDataForAllSourcesAsync(true).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(Filter))
            {
                TelemetryService.TrackActionEvent(new SearchTextTelemetryAction(Filter));
            }
        }

        private async Task ExecuteApplyFilterCommand()
        {
            // The dialog is popped before reloading, with ConfigureAwait(true) so the pop's
            // continuation resumes on the captured context.
            await NavigationService.PopDialog().ConfigureAwait(true);
            await LoadDataForAllSourcesAsync(true).ConfigureAwait(false);
        }

        private async Task ExecuteNavigateToLogTaskMenuCommand()
        {
            // Opens the navigation item whose NavigationId equals the fixed id in the current
            // category. If none matches, null is passed as the parameter.
            var items = await DataStore.GetItemsAsync(Category.ToString()).ConfigureAwait(true);
            var navigationParamteres = new NavigationParameters
            {
                { "navigationItem", items.FirstOrDefault(x => x.NavigationId == 107) }
            };
            await NavigationService.NavigateAsync<NavigationItemViewModel>(navigationParamteres);
        }

        /// <summary>
        /// Cancels and disposes the token source at most once, guarded by _isOperationCancelled.
        /// Any exception from the cancel is reported to telemetry and not rethrown, so navigating
        /// away continues.
        /// </summary>
        private void TryCancelOperation()
        {
            try
            {
                if (!_isOperationCancelled && CancellationTokenSource != null && CancellationTokenSource.Token.CanBeCanceled)
                {
                    CancellationTokenSource.Cancel();
                    CancellationTokenSource.Dispose();
                    _isOperationCancelled = true;
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
        }

        /// <summary>
        /// Builds the three groups shown for open tickets: team tickets, tickets resolved in the
        /// last seven days, then the remaining open tickets. The callers guarantee OpenTickets and
        /// ResolvedTickets are not null.
        /// </summary>
        private List<TicketTeamCategory> GetOpenTicketsGroupped()
        {
            var ticketsList = OpenTickets;

            var openTicketsGroup = ticketsList.Where(GetIsTicketInMyTeamGroup);
            var groupOrderedOpenTickets = openTicketsGroup.OrderByDescending(item => item.CreatedDate);

            var myTeamGroup = new TicketTeamCategory(groupOrderedOpenTickets)
            {
                Title = GetMyTeamGroupTitle(),
                IsExpanded = groupOrderedOpenTickets.Any(),
                IsVisible = true,
            };

            var resolvedTickets = ResolvedTickets;

            // Same ordering as the resolved merge in the loader: ResolvedDate, newest first,
            // falling back to ClosedDate when ResolvedDate is DateTime.MinValue.
            var groupOrderedResolvedTickets = resolvedTickets.OrderByDescending(item => item.ResolvedDate == DateTime.MinValue ? item.ClosedDate : item.ResolvedDate);

            var resolvedGroup = new TicketTeamCategory(groupOrderedResolvedTickets)
            {
                Title = GetTicketsFromLastSevenDaysTitle(),
                IsExpanded = groupOrderedResolvedTickets.Any(),
                IsVisible = true,
            };

            var theirTeamGroup = new TicketTeamCategory(ticketsList.Where(item => !GetIsTicketInMyTeamGroup(item)).OrderByDescending(item => item.CreatedDate));
            theirTeamGroup.Title = GetTheirsTeamGroupTitle();
            theirTeamGroup.IsVisible = true;
            // The other-team group starts expanded only when the team group is empty. With 0 team
            // tickets and 3 others, the team group is collapsed and the other group is expanded.
            theirTeamGroup.IsExpanded = myTeamGroup.IsExpanded == false && theirTeamGroup.IsVisible;

            return
                new List<TicketTeamCategory>(
                new[]
                {
                                    myTeamGroup,
                                    resolvedGroup,
                                    theirTeamGroup,
                });
        }

        /// <summary>
        /// Called with no arguments to clear all three lists, or with the merged results. Null
        /// arguments become empty lists, never null. It then raises change notifications for the
        /// grouped view, the count and the load-more flags. It must run on the main thread, which
        /// is why every caller posts it there.
        /// </summary>
        private void ResetAllTicketsCollections(
            IEnumerable<Ticket> openTickets = null,
            IEnumerable<Ticket> closedTickets = null,
            IEnumerable<Ticket> resolvedTickets = null)
        {
            OpenTickets = openTickets?.ToList() ?? new List<Ticket>();
            ClosedTickets = closedTickets?.ToList() ?? new List<Ticket>();
            ResolvedTickets = resolvedTickets?.ToList() ?? new List<Ticket>();

            OnPropertyChanged(nameof(OpenTicketsGroupped));
            OnPropertyChanged(nameof(HasMore));
            OnPropertyChanged(nameof(CanLoadMore));
            OnPropertyChanged(nameof(OpenTicketsGrouppedCount));
        }
    }
}
