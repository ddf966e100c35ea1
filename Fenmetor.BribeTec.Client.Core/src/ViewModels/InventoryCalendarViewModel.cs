/*
 * Shows a centre's inventories as grid rows, each holding booking cells laid out over a chosen
 * period. The period can be a day of hours, a week, a month of days, or six or twelve months.
 * Navigation picks the general or meeting-room mode. OnNavigatedToAsync then reloads whenever the
 * cached context's location changes. Each load runs LoadData, then PrepareGuideGrid, which sets
 * the range and column headers, then GetCentreInventories, which fetches inventories and bookings.
 * TransformInventoryDataToDisplay, CreateInventoryRow and CalculateGridPlacements turn that data
 * into positioned cells. FilterItemsWithAppliedOptions narrows the rows into InventoriesToShow.
 * The filter dialog is built by InitializeFilter once the first load finishes, and the string in
 * ViewTypeSelected drives range lengths, column maths and cell placement throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using System.Collections.ObjectModel;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Bindable state and commands for the calendar page; most commands end in LoadData or a re-run
    /// of FilterItemsWithAppliedOptions over the cached rows.
    /// </summary>
    public class InventoryCalendarViewModel : SubBaseViewModel
    {
        private readonly IFormatSource _dateTimeFormatSource;
        /// <summary>
        /// Created once here and passed to the same dialog each time the guide is opened.
        /// </summary>
        private readonly CalendarAvailabilityGuideViewModel _calendarAvailabilityGuideDialog;
        /// <summary>
        /// Options last applied as filters. When this is null, FilterItemsWithAppliedOptions does
        /// no narrowing by type. It is set by InitializeFilter, by an apply and by meeting-room
        /// navigation, and cleared by CleanFiltersApplied.
        /// </summary>
        private List<Option> _appliedFilterOptions;
        private string _viewTypeSelected;
        private List<InventoryCalendarColumn> _columnsTitles;
        /// <summary>
        /// Stays null until InitializeFilter runs after the first load; commands that read its
        /// options assume that has happened.
        /// </summary>
        private CalendarAvailabilityFilterViewModel _calendarAvailabilityFilterDialog;
        /// <summary>
        /// Bookings from the last load with null entries removed. Used to find the DTO behind a
        /// selected cell and to match company names in text search.
        /// </summary>
        private List<BookingDto> _bookings;
        private List<RowGridItem> _inventoriesToShow;
        /// <summary>
        /// Every row built by the last load, before filtering. Re-filtering reads this without
        /// fetching again, and LoadData nulls it while a load runs.
        /// </summary>
        private List<RowGridItem> _allInventoryData;
        private ObservableCollection<Option> _inventoryTypeOptions;
        private BookingDetails _selectedBooking;
        private DateTime _rangeFrom;
        private DateTime _rangeTo;
        private ObservableCollection<Option> _filtersApplied = new ObservableCollection<Option>();
        private bool _isMeetingRoom;
        /// <summary>
        /// One-shot flag that stops CleanFiltersApplied from wiping the meeting-room filter on the
        /// first load after meeting-room navigation.
        /// </summary>
        private bool _initializeMeetingRoom;
        /// <summary>
        /// Static with a count of 1, so it is shared by every instance. ExecuteChangePeriod runs
        /// one period change at a time and drops taps that arrive while one is running.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1);
        private string _filter;
        private List<Inventory> _centreInventories = new List<Inventory>();
        /// <summary>
        /// Product type ids sent to both the inventory search and the booking search.
        /// </summary>
        private readonly int[] _supportedProducts = {1000, 3000, 4000, 7000, 8000, 10000, 14000};
        /// <summary>
        /// Renewal status ids for which TransformInventoryDataToDisplay adds no renewal bar.
        /// </summary>
        private readonly int[] _notSupportedRenewalStatuses = { 4, 5, 6 };
        private Dictionary<long, string> _companyNames;
        private DateTime? _selectedDate;
        /// <summary>
        /// Location number of the last loaded context. OnNavigatedToAsync reloads only when the
        /// current context differs, so returning to the page for the same centre keeps the grid as
        /// it was.
        /// </summary>
        private string _locationNumber;
        /// <summary>
        /// Chosen per mode in OnNavigatingToAsync. It also selects which telemetry actions and
        /// filter-apply event ids are used.
        /// </summary>
        private TelemetryRootEventId _telemetryRootEventId;

        /// <summary>
        /// Starts in the Daily view on today's date. The booking-details command is enabled only
        /// while a selected booking has an id. Go-to-today is disabled while busy, and SetIsBusy
        /// refreshes that state.
        /// </summary>
        public InventoryCalendarViewModel(IBaseServiceProvider baseServiceProvider, IFormatSourceFactory formatSourceFactory)
            : base(baseServiceProvider)
        {
            Category = CategoryType.Booking;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            _calendarAvailabilityGuideDialog = new CalendarAvailabilityGuideViewModel();
            ViewTypeSelected = "Daily";
            _selectedDate = DateTime.Today.Date;

            OpenCalendarFiltersCommand = new Command(ExecuteOpenCalendarFiltersCommand);
            OpenCalendarGuideCommand = new Command(ExecuteOpenCalendarGuideCommand);
            NavigateToBookingDetailsCommand = new AsyncCommand(ExecuteNavigateToBookingDetailsCommand, () => !string.IsNullOrEmpty(SelectedBookingId?.BookingId));
            ChangePeriodCommand = new AsyncCommand<string>(ExecuteChangePeriod);
            ChangeDateCommand = new AsyncCommand(ExecuteChangeDateCommand);
            GoToTodayCommand = new AsyncCommand(ExecuteGoToToday, () => !IsBusy);
            SelectBookingCommand = new Command(item => ExecuteSelectBookingCommand(item as BookingDetails));
            AddBookingCommand = new Command(ExecuteAddBookingCommand);
            RemoveFilterCommand = new AsyncCommand<object>(ExecuteRemoveFilterCommand);
            FilterInventoriesCommand = new AsyncCommand(ExecuteFilterInventoriesCommand);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.BookingNoTrack;

        public override TelemetryRootEventId TelemetryRootEventId => _telemetryRootEventId;

        public ObservableCollection<Option> FiltersApplied
        {
            get { return _filtersApplied; }
            set
            {
                SetProperty(ref _filtersApplied, value);
            }
        }

        public AsyncCommand<object> RemoveFilterCommand { get; }

        public Command OpenCalendarFiltersCommand { get; }

        public AsyncCommand<string> ChangePeriodCommand { get; }

        public AsyncCommand ChangeDateCommand { get; }

        public AsyncCommand GoToTodayCommand { get; }

        public Command OpenCalendarGuideCommand { get; }

        public AsyncCommand NavigateToBookingDetailsCommand { get; }

        public Command SelectBookingCommand { get; }

        public Command AddBookingCommand { get; }

        public AsyncCommand FilterInventoriesCommand { get; }

        /// <summary>
        /// A changed value is copied into SelectedDate so the date picker follows period moves.
        /// Assigning the same value leaves SelectedDate alone.
        /// </summary>
        public DateTime RangeFrom
        {
            get { return _rangeFrom; }
            set
            {
                if (SetProperty(ref _rangeFrom, value))
                {
                    SelectedDate = value;
                }
            }
        }

        /// <summary>
        /// The Daily grid begins at 08:00 on RangeFrom's day, and every other view begins at
        /// midnight. For example, a daily RangeFrom of 14:00 still gives a grid start of 08:00 that
        /// day.
        /// </summary>
        public DateTime ActualRangeFrom => ViewTypeSelected != "Daily" ? RangeFrom.Date : RangeFrom.Date.AddHours(8);

        public DateTime RangeTo
        {
            get { return _rangeTo; }
            set
            {
                SetProperty(ref _rangeTo, value);
            }
        }

        /// <summary>
        /// The Daily grid ends at 18:00; other views end at the midnight after RangeTo's day, so
        /// the range excludes its end. For example, a week whose RangeTo is the seventh day at
        /// 23:59:59 ends at midnight starting the eighth day, giving exactly 7 days.
        /// </summary>
        public DateTime ActualRangeTo => ViewTypeSelected != "Daily" ? RangeTo.Date.AddDays(1) : RangeTo.Date.AddHours(18);

        public DateTime? SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                SetProperty(ref _selectedDate, value);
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
                if (SetProperty(ref _filter, value))
                {
                }
            }
        }

        /// <summary>
        /// Shows one date with its day name when both ends fall on the same date, as in Daily.
        /// Otherwise it shows "from to to". PrepareGuideGrid raises the change by hand because the
        /// value depends on both range ends.
        /// </summary>
        public string DateRangeDescription => RangeFrom.Date == RangeTo.Date ? RangeFrom.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.DateWithDayName)) : RangeFrom.ToString(_dateTimeFormatSource.GetFormat()) + " to " + RangeTo.ToString(_dateTimeFormatSource.GetFormat());

        public List<RowGridItem> InventoriesToShow
        {
            get { return _inventoriesToShow; }
            set
            {
                // Also raises InventoryTypeOptions so the bound type list refreshes together with
                // the rows.
                if (SetProperty(ref _inventoriesToShow, value))
                {
                    OnPropertyChanged(nameof(InventoryTypeOptions));
                }
            }
        }

        public ObservableCollection<Option> InventoryTypeOptions
        {
            get { return _inventoryTypeOptions; }
            set
            {
                SetProperty(ref _inventoryTypeOptions, value);
            }
        }

        /// <summary>
        /// Acts as a toggle. The previous booking always loses its IsSelected flag. Passing a
        /// booking with the current BookingId clears the selection, so tapping the selected cell
        /// again deselects it. Any other booking becomes selected and flagged. The details
        /// command's enabled state is refreshed every time.
        /// </summary>
        public BookingDetails SelectedBookingId
        {
            get { return _selectedBooking; }
            set
            {
                if (_selectedBooking != null)
                {
                    _selectedBooking.IsSelected = false;
                }
                if (_selectedBooking?.BookingId != value?.BookingId)
                {
                    SetProperty(ref _selectedBooking, value);
                    if (value != null)
                    {
                        value.IsSelected = true;
                    }
                }
                else
                {
                    SetProperty(ref _selectedBooking, null);
                }
                NavigateToBookingDetailsCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// For 6months and Yearly, this counts days in the actual range rather than month columns,
        /// because CalculateGridPlacements places those cells in days. A Yearly range with no leap
        /// day ends twelve months on plus one day, giving 366. Other views use the header count: 10
        /// for Daily, 7 for Weekly and 31 for Monthly.
        /// </summary>
        public int ColumnsCount => (ViewTypeSelected.Equals("Yearly") || ViewTypeSelected.Equals("6months"))
            ? (ActualRangeTo - ActualRangeFrom).Days
            : Columns?.Count ?? 0;

        public List<InventoryCalendarColumn> Columns
        {
            get { return _columnsTitles; }
            set
            {
                if (SetProperty(ref _columnsTitles, value))
                {
                    // ColumnsCount reads Columns for the shorter views, so it is raised whenever
                    // the headers change.
                    OnPropertyChanged(nameof(ColumnsCount));
                }
            }
        }

        public string ViewTypeSelected
        {
            get { return _viewTypeSelected; }
            set
            {
                SetProperty(ref _viewTypeSelected, value);
            }
        }

        public Dictionary<long, string> CompanyNames
        {
            get { return _companyNames; }
            set
            {
                SetProperty(ref _companyNames, value);
            }
        }

        /// <summary>
        /// Holds the first load of a location plus its InitializeFilter continuation, so callers
        /// can await the point where the dialog exists.
        /// </summary>
        internal Task Initialized { get; set; }

        internal List<BookingDto> Bookings
        {
            get { return _bookings; }
            set
            {
                SetProperty(ref _bookings, value);
            }
        }

        private bool IsDaily => ViewTypeSelected == "Daily";

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // If the parameter is absent, the mode kept from an earlier navigation stays in force.
            if (navigationParameters.TryGetValue("isMeetingRoom", out bool isMeetingRoom))
            {
                _isMeetingRoom = isMeetingRoom;
            }

            if (_isMeetingRoom)
            {
                _initializeMeetingRoom = true;
                Title = Translator.Translate("MeetingRoomCalendar");
                // Only MeetingRoom chips survive, and the applied options become the single
                // selected MeetingRoom option. The first filter pass therefore narrows rows to
                // that type before the dialog exists.
                FiltersApplied = FiltersApplied?.Where(x => x?.Name == "MeetingRoom")?.ToObservableCollection();
                _appliedFilterOptions = new List<Option> { new Option(null, "MeetingRoom", "Meeting Room") { IsSelected = true } };
                _telemetryRootEventId = TelemetryRootEventId.MeetingRoomCalendarView;
            }
            else
            {
                Title = Translator.Translate("InventoryCalendarViewTitle");
                _telemetryRootEventId = TelemetryRootEventId.InventoryCalendarView;
            }
        }

        /// <summary>
        /// The context is refreshed on every arrival, but data reloads only when the location
        /// number changed.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            Context = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);
            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                NavigationItem = navigationItem;
            }
            if (Context?.LocationNumber != null && Context.LocationNumber != _locationNumber)
            {
                (Initialized = LoadData(DateTime.Today, true).ContinueWith((task) => InitializeFilter())).ConfigureAwait(false);
                OnPropertyChanged(nameof(NavigationItem));
                CleanFiltersApplied();
                _locationNumber = Context.LocationNumber;
            }
        }

        /// <summary>
        /// Removes the chip's option inside the dialog, then re-applies without closing a dialog.
        /// Arguments that are not an Option are ignored.
        /// </summary>
        internal async Task ExecuteRemoveFilterCommand(object appliedFilter)
        {
            if (appliedFilter is Option filter)
            {
                _calendarAvailabilityFilterDialog.RemoveOptionFilter(filter);
                await ExecuteApplyFilterCommandAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// popDialog is true when the dialog's own Apply button calls this and false when a chip is
        /// removed from the page.
        /// </summary>
        internal async Task ExecuteApplyFilterCommandAsync(bool popDialog)
        {
            if (popDialog)
            {
                await NavigationService.PopDialog().ConfigureAwait(false);
            }
            var filterBy = _calendarAvailabilityFilterDialog.Options.Where(x => x.IsSelected)?.ToList();

            // An empty selection switches "All" on and reads the selection again, so filtering
            // never runs with nothing selected.
            if (filterBy == null || !filterBy.Any())
            {
                _calendarAvailabilityFilterDialog.AllSwitch.IsSelected = true;
                filterBy = _calendarAvailabilityFilterDialog.Options.Where(x => x.IsSelected)?.ToList();
            }

            var viewType = _calendarAvailabilityFilterDialog.SelectedViewType;

            _appliedFilterOptions = filterBy;
            // Type filtering reuses the cached rows without fetching. A new load starts only when
            // the view type changes, and that load filters again with the same applied options.
            InventoriesToShow = FilterItemsWithAppliedOptions(_allInventoryData)?.ToList();

            if (viewType != null && viewType.Name != ViewTypeSelected)
            {
                ViewTypeSelected = viewType.Name;
                await LoadData(RangeFrom).ConfigureAwait(false);
            }

            FiltersApplied.Clear();
            // Chips are rebuilt from the dialog's current option filters, so page and dialog show
            // the same set.
            FiltersApplied = new ObservableCollection<Option>(_calendarAvailabilityFilterDialog.GetOptionFilters());
        }

        internal async Task ExecuteChangeDateCommand()
        {
            // Reloads only when the picked date differs from the current start date, so the
            // SelectedDate update made by the RangeFrom setter does not cause a second load.
            if (SelectedDate.HasValue && SelectedDate.Value.Date != RangeFrom.Date)
            {
                await LoadData(SelectedDate.Value).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Puts both the dialog selection and ViewTypeSelected back to Daily so they agree, then
        /// loads today. Before the first load the dialog is null and only ViewTypeSelected changes.
        /// </summary>
        internal async Task ExecuteGoToToday()
        {
            var selectedViewType = _calendarAvailabilityFilterDialog?.ViewTypes?.FirstOrDefault(item => item?.Name == "Daily");
            if (_calendarAvailabilityFilterDialog != null) _calendarAvailabilityFilterDialog.SelectedViewType = selectedViewType;
            ViewTypeSelected = "Daily";
            await LoadData(DateTime.Today.Date).ConfigureAwait(false);
        }

        internal void ExecuteOpenCalendarGuideCommand()
        {
            NavigationService.TryDisplayDialogWithContent<CalendarAvailabilityGuideViewModel>(WebUtility.HtmlDecode("thl-question-circle"), "Guide", _calendarAvailabilityGuideDialog);
        }

        internal void ExecuteOpenCalendarFiltersCommand()
        {
            NavigationService.TryDisplayDialogWithContent<CalendarAvailabilityFilterViewModel>("thl-filter-fill", "Filter", _calendarAvailabilityFilterDialog);
        }

        /// <summary>
        /// Finds the booking DTO whose SaleId equals the selected cell's BookingId and builds a
        /// Booking from it. It then adds the company name and currency, and sets digits from the
        /// centre's PriceFormating, defaulting to 2.
        /// </summary>
        internal async Task ExecuteNavigateToBookingDetailsCommand()
        {
            try
            {
                var selectedBookingDto = _bookings?.FirstOrDefault(x => x.SaleId.Equals(_selectedBooking.BookingId));
                var booking = Booking.FromDto(selectedBookingDto);

                if (booking != null)
                {
                    if (CompanyNames != null && CompanyNames.TryGetValue(booking.CompanyId, out var companyName))
                    {
                        booking.CompanyName = companyName;
                    }

                    var currency = await ManagerService.GetCurrencyById(booking.CurrencyCode).ConfigureAwait(false);
                    if (currency != null)
                    {
                        booking.Currency = currency;
                    }

                    booking.NumberOfDigits = SelectedCentreLocation?.PriceFormating ?? 2;

                    var parameters = new NavigationParameters { { "booking", booking }, { "rootScreenId", TelemetryRootEventId } };

                    // The selection is cleared on the main thread before navigating, so the cell
                    // is not left highlighted when the user comes back.
                    Device.BeginInvokeOnMainThread(() => SelectedBookingId = null);

                    // The telemetry action follows the page mode set during navigation.
                    if (TelemetryRootEventId == TelemetryRootEventId.InventoryCalendarView)
                    {
                        TelemetryService.TrackActionEvent(new LoadCalendarBookingDetailsTelemetryAction(booking?.Id, booking?.BookingReference));
                    }
                    else
                    {
                        TelemetryService.TrackActionEvent(new LoadMeetingRoomCalendarDetailsTelemetryAction(booking?.Id, booking?.BookingReference));
                    }

                    await NavigationService.NavigateAsync<CalendarBookingDetailsViewModel>(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Taps are ignored while busy, for null items, and for renewal-period entries. Those
        /// entries are the extra bars TransformInventoryDataToDisplay builds from an existing
        /// booking.
        /// </summary>
        internal void ExecuteSelectBookingCommand(BookingDetails bookingDetails)
        {
            if (IsBusy)
            {
                return;
            }

            if (bookingDetails == null || bookingDetails.BookingStatus == BookingStatus.RenewalPeriod)
            {
                return;
            }

            SelectedBookingId = bookingDetails;
        }

        /// <summary>
        /// Only shows a "coming soon" toast; the tapped item is not used.
        /// </summary>
        internal void ExecuteAddBookingCommand(object item)
        {
            ToastService.Toast(Translator.Translate("NotAvailableLabel"), Translator.Translate("ComingSoonMessage"));
        }

        /// <summary>
        /// The command parameter is a signed step such as "1" or "-1", and text that is not an
        /// integer is ignored. The step moves by days for Daily, by 7 days for Weekly, by months
        /// for Monthly, by 6 months for 6months and by years for Yearly. For example, a weekly
        /// start on the 10th with "-1" reloads from the 3rd.
        /// </summary>
        internal async Task ExecuteChangePeriod(string selectedDirection)
        {
            // A change already holding the semaphore makes this call return at once instead of
            // queueing behind it.
            if (Semaphore.CurrentCount == 0)
            {
                return;
            }

            if (int.TryParse(selectedDirection, out var direction))
            {
                await Semaphore.WaitAsync().ConfigureAwait(false);
                switch (ViewTypeSelected)
                {
                    case "Daily":
                        await LoadData(RangeFrom.AddDays(direction), true).ConfigureAwait(false);
                        break;

                    case "Weekly":
                        await LoadData(RangeFrom.AddDays(direction * 7), true).ConfigureAwait(false);
                        break;

                    case "Monthly":
                        await LoadData(RangeFrom.AddMonths(direction), true).ConfigureAwait(false);
                        break;

                    case "6months":
                        await LoadData(RangeFrom.AddMonths(direction * 6), true).ConfigureAwait(false);
                        break;

                    case "Yearly":
                        await LoadData(RangeFrom.AddYears(direction), true).ConfigureAwait(false);
                        break;
                }
                // LoadData catches its own failures, so the release is reached after a failed load
                // as well. An unknown view type reaches it without loading.
                Semaphore.Release();
            }
        }

        /// <summary>
        /// Re-applies text and type filters to the cached rows. It does nothing before the first
        /// load or while a load has nulled the cache.
        /// </summary>
        internal async Task ExecuteFilterInventoriesCommand()
        {
            if (_allInventoryData == null)
            {
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);
            InventoriesToShow = FilterItemsWithAppliedOptions(_allInventoryData)?.ToList();
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// The first call builds the dialog from the current InventoryTypeOptions and the five view
        /// types. It then copies the dialog's selected view type into ViewTypeSelected so both
        /// agree. Later calls only swap in the freshly loaded type options. In both cases the
        /// selections are reset for the page mode.
        /// </summary>
        internal void InitializeFilter()
        {
            if (_calendarAvailabilityFilterDialog == null)
            {
                var viewTypeOptions = new List<Option>
                {
                    new Option(null, "Daily", "Daily", true),
                    new Option(null, "Weekly", "Weekly"),
                    new Option(null, "Monthly", "Monthly"),
                    new Option(null, "6months", "6 months"),
                    new Option(null, "Yearly", "Yearly")
                };

                var argsTelemetryEventId = TelemetryRootEventId == TelemetryRootEventId.InventoryCalendarView
                    ? TelemetryEventId.FilterApplyInventoryCalendarButton
                    : TelemetryEventId.FilterApplyMeetingRoomButton;

                _calendarAvailabilityFilterDialog = new CalendarAvailabilityFilterViewModel(
                    InventoryTypeOptions,
                    viewTypeOptions,
                    argsTelemetryEventId);

                // Apply is enabled only while at least one option in the dialog is selected.
                _calendarAvailabilityFilterDialog.ApplyCommand = new AsyncCommand(
                    async () => await ExecuteApplyFilterCommandAsync(true).ConfigureAwait(false),
                    () => _calendarAvailabilityFilterDialog.Options.Any(x => x.IsSelected.Equals(true)));

                ViewTypeSelected = _calendarAvailabilityFilterDialog.SelectedViewType.Name;
            }
            else
            {
                _calendarAvailabilityFilterDialog.Options = InventoryTypeOptions;
            }

            if (_isMeetingRoom)
            {
                // Meeting-room mode selects only the MeetingRoom option and shows it as the single
                // chip.
                foreach (var item in _calendarAvailabilityFilterDialog.Options)
                {
                    item.IsSelected = item.Name.Equals("MeetingRoom");
                }

                FiltersApplied = new ObservableCollection<Option>(_calendarAvailabilityFilterDialog.Options.Where(x => x.Name.Equals("MeetingRoom")));
            }
            else
            {
                foreach (var item in _calendarAvailabilityFilterDialog.Options)
                {
                    item.IsSelected = true;
                }
            }

            // Stores every option, selected or not. In general mode all are selected, so their
            // count equals InventoryTypeOptions and FilterItemsWithAppliedOptions does no
            // narrowing.
            _appliedFilterOptions = _calendarAvailabilityFilterDialog.Options.ToList();
        }

        /// <summary>
        /// Turns busy on, refreshes the context, and fetches inventories and bookings for the
        /// range. The inventory fetch returns nothing when reloadInventories is false. It then
        /// rebuilds the rows and filters them. Busy is cleared here only on success; LoadData
        /// clears it after a failure.
        /// </summary>
        internal async Task GetCentreInventories(DateTime from, DateTime to, bool reloadInventories = true)
        {
            await SetIsBusy(true).ConfigureAwait(false);
            Context = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);

            var inventories = reloadInventories ? await ManagerService.GetAllCentreInventories(Context.LocationNumber, from, to, _supportedProducts).ConfigureAwait(false) : Enumerable.Empty<InventoryDto>();

            var bookings = await RetrieveBookingsFor(from, to, _supportedProducts).ConfigureAwait(false);

            // A null inventory result leaves the previous inventories and type options in place.
            if (inventories != null)
            {
                var centreInventories = inventories.ToList();

                // Duplicate inventories with the same Id are merged into the first one, with the
                // distinct Configurations of every duplicate stored in SourceConfigurations. Each
                // merged inventory is converted for the current actual range, and inventories
                // without supported products are dropped.
                _centreInventories = centreInventories.GroupBy(item => item.Id).Select(item =>
                {
                    var firstInventory = item.First();
                    firstInventory.SourceConfigurations = item.SelectMany(inventory => inventory.Configurations).Distinct().ToList();
                    return firstInventory;
                }).Distinct().Select(i => Inventory.FromDto(i, ActualRangeFrom, ActualRangeTo)).Where(x => x.SupportedProducts != null && x.SupportedProducts.Any()).ToList();

                // One option per distinct supported product; its name is the key with spaces
                // removed, so a key of "Meeting Room" gives the option name "MeetingRoom" used by
                // meeting-room mode.
                InventoryTypeOptions = _centreInventories.SelectMany(inventory => inventory.SupportedProducts).Distinct()
                    .Select(y => new Option(y.Value, y.Key.Replace(" ", string.Empty), y.Key)).ToObservableCollection();

                // "All" goes first and is preselected, so it counts toward the total that
                // FilterItemsWithAppliedOptions compares against.
                InventoryTypeOptions.Insert(0, new Option(null, "All", "All", true));
            }

            var totalBookings = new List<BookingDto>();

            totalBookings.AddRange(bookings);
            // Null booking entries are removed before rows are built, so later lookups by SaleId
            // or CompanyName do not meet nulls.
            totalBookings.RemoveAll(item => item == null);
            _bookings = totalBookings;

            _allInventoryData = TransformInventoryDataToDisplay(_bookings, _centreInventories);
            InventoriesToShow = FilterItemsWithAppliedOptions(_allInventoryData).ToList();
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one product type and tags each item with that single product id. The tagging
        /// happens inside a deferred Select, so it runs when the result is enumerated and again on
        /// each enumeration.
        /// </summary>
        internal async Task<IEnumerable<InventoryDto>> RetrieveInventories(DateTime from, DateTime to, int productTypeId)
        {
            var inventoryItems = await ManagerService.GetCentreInventories(Context.LocationNumber, from, to, productTypeId).ConfigureAwait(false);
            return inventoryItems.Select(item => { item.SourceProduct = new[] { productTypeId }; return item; });
        }

        /// <summary>
        /// A null search result gives an empty sequence and leaves CompanyNames as it was.
        /// Otherwise names are loaded for the bookings and copied onto each booking whose company
        /// id is known; text search matches those names.
        /// </summary>
        internal async Task<IEnumerable<BookingDto>> RetrieveBookingsFor(DateTime from, DateTime to, int[] productTypeIds)
        {
            var bookings = await ManagerService.SearchAllBookings(Context.LocationNumber, from, to, productTypeIds).ConfigureAwait(false);
            if (bookings == null)
            {
                return Enumerable.Empty<BookingDto>();
            }

            CompanyNames = await GetAccountsNames(bookings).ConfigureAwait(false);

            if (CompanyNames != null)
            {
                foreach (var booking in bookings)
                {
                    if (CompanyNames.ContainsKey(booking.CompanyId))
                    {
                        booking.CompanyName = CompanyNames[booking.CompanyId];
                    }
                }
            }

            return bookings;
        }

        /// <summary>
        /// Builds one row per inventory, holding that inventory's bookings in the listed sale
        /// statuses. In views other than Daily it also adds a renewal bar where one applies. Rows
        /// are sorted by inventory name.
        /// </summary>
        internal List<RowGridItem> TransformInventoryDataToDisplay(IEnumerable<BookingDto> bookings, IEnumerable<Inventory> inventories)
        {
            var availableSale = new List<string> { "10000", "10020", "10030", "10040", "10090" };
            var data = new List<RowGridItem>();

            foreach (var inv in inventories)
            {
                // A booking is matched by the string form of its InventoryId. Bookings that start
                // and end on one day with an end hour before 8 are dropped, because they fall
                // before the daily grid opens; a 07:00–07:45 booking is one example.
                var relatedBookings = bookings.Where(x => x.InventoryId.ToString() == inv.InventoryId && availableSale.Contains(x.SaleStatus)).Where(item => !(item.StartDate.Date == item.EndDate.Date && item.EndDate.Hour < 8)).ToList();

                var relatedBookingDetails = new List<BookingDetails>();

                foreach (var booking in relatedBookings)
                {
                    var bookingDetails = BookingDetails.FromDto(booking, _dateTimeFormatSource);

                    // In Daily, a booking lying on the shown day is skipped when its end hour is
                    // at or before 8 or its start hour is at or after 18. Only whole hours are
                    // compared, so an 18:30 start is skipped.
                    if (IsDaily && bookingDetails.StartDate.Date == ActualRangeFrom.Date && bookingDetails.EndDate.Date == ActualRangeTo.Date && (bookingDetails.EndTime.Hours <= ActualRangeFrom.TimeOfDay.Hours || bookingDetails.StartTime.Hours >= ActualRangeTo.TimeOfDay.Hours))
                    {
                        continue;
                    }

                    relatedBookingDetails.Add(bookingDetails);

                    // Outside Daily, a renewal window that has both dates, overlaps the actual
                    // range and has a status not in the excluded list gets a second entry. That
                    // entry is marked RenewalPeriod so it cannot be selected.
                    if (!IsDaily && !_notSupportedRenewalStatuses.Contains(booking.RenewalStatusId) && booking.RenewalStartDate.HasValue && booking.RenewalEndDate.HasValue && booking.RenewalStartDate <= ActualRangeTo && booking.RenewalEndDate >= ActualRangeFrom)
                    {
                        var renewalDetails = BookingDetails.FromDto(booking, _dateTimeFormatSource);
                        renewalDetails.StartDate = booking.RenewalStartDate.Value;
                        renewalDetails.EndDate = booking.RenewalEndDate.Value;
                        renewalDetails.BookingStatus = BookingStatus.RenewalPeriod;

                        relatedBookingDetails.Add(renewalDetails);
                    }
                }

                data.Add(CreateInventoryRow(inv, relatedBookingDetails));
            }

            var processedData = data.OrderBy(x => x.HeaderObject.InventoryName).ToList();

            return processedData;
        }

        /// <summary>
        /// ColumnsCount is captured when the row is built. GridItems is a deferred Select, so
        /// CreateBookingCell and its placement run each time the cells are enumerated, using the
        /// view state current at that moment.
        /// </summary>
        internal RowGridItem CreateInventoryRow(Inventory inventory, IEnumerable<BookingDetails> relatedBookings)
        {
            return new RowGridItem
            {
                HeaderObject = inventory,
                ColumnsCount = ColumnsCount,
                IncludeHeader = true,
                GridItems = relatedBookings.Select(CreateBookingCell)
            };
        }

        internal GridItemBookingDetails CreateBookingCell(BookingDetails bookingDetails)
        {
            var item = new GridItemBookingDetails
            {
                BookingDetails = bookingDetails,
            };

            CalculateGridPlacements(item);

            return item;
        }

        /// <summary>
        /// Converts a booking into a grid column, a span and fractional offsets. Columns are hours
        /// from 08:00 in Daily and days in the other views. Actual dates are preferred unless they
        /// are DateTime.MinValue.
        /// </summary>
        internal void CalculateGridPlacements(GridItemBookingDetails item)
        {
            var bookingDetails = item.BookingDetails;

            if (bookingDetails == null)
            {
                return;
            }

            var itemStartDate = bookingDetails.ActualStartDate != DateTime.MinValue ? bookingDetails.ActualStartDate : bookingDetails.StartDate;
            var itemEndDate = bookingDetails.ActualEndDate != DateTime.MinValue ? bookingDetails.ActualEndDate : bookingDetails.EndDate;

            // An end at exactly midnight is read as the end of that day, 23:59:59, so the last day
            // still gets drawn.
            if (itemEndDate.TimeOfDay == TimeSpan.Zero)
            {
                itemEndDate = itemEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
            }

            long filterStartDate;
            long filterEndDate;

            // Outside Daily, a booking covers whole days: the start snaps to midnight and the end
            // to the following midnight. For example, a booking from the third day 10:00 to the
            // fourth day 15:00 becomes column 2 with a span of 2 in a week starting on the first.
            if (!IsDaily)
            {
                itemStartDate = itemStartDate.Date;
                itemEndDate = itemEndDate.Date.AddDays(1);
            }

            // The booking is clipped to the actual range before measuring, so cells starting
            // earlier begin at column 0 and cells running past the end stop at the last column.
            filterStartDate = Math.Max(ActualRangeFrom.Ticks, itemStartDate.Ticks);
            filterEndDate = Math.Min(ActualRangeTo.Ticks, itemEndDate.Ticks);

            var startDifference = new DateTime(filterStartDate) - ActualRangeFrom;
            var spanDifference = TimeSpan.FromTicks(filterEndDate - filterStartDate);

            // In Daily, with the grid opening at 08:00, a 09:30–11:00 booking is 1.5 hours in and
            // 1.5 hours long. That gives Column 1 and ColumnSpan 1, StartOffset 0.5 and EndOffset
            // 1.0, the span's leftover half hour added to the start offset.
            item.ColumnSpan = ViewTypeSelected == "Daily" ? (int)Math.Truncate(spanDifference.TotalHours) : spanDifference.Days;
            item.Column = ViewTypeSelected == "Daily" ? (int)Math.Truncate(startDifference.TotalHours) : startDifference.Days;
            item.StartOffset = startDifference.TotalHours - Math.Truncate(startDifference.TotalHours);
            item.EndOffset = spanDifference.TotalHours - Math.Truncate(spanDifference.TotalHours) + item.StartOffset;
        }

        /// <summary>
        /// Filters in two stages, by inventory type and then by search text. The result is
        /// deferred, and callers call ToList on it.
        /// </summary>
        internal IEnumerable<RowGridItem> FilterItemsWithAppliedOptions(List<RowGridItem> inventoryData)
        {
            IEnumerable<string> filteredCompanies;

            // No type narrowing happens when no options are applied or when the selected count
            // equals the full type list, "All" included. Otherwise a row is kept when any of its
            // product keys equals the Description of a selected option.
            var inventoriesByInventoryTypeFiltered = _appliedFilterOptions == null || _appliedFilterOptions.Count(x => x.IsSelected) == InventoryTypeOptions?.Count ? inventoryData?.AsEnumerable() :
                inventoryData?.Where(gridItem =>
                {
                    var selectedInventoryTypes = _appliedFilterOptions?.Where(item => item.IsSelected).Select(item => item?.Description);

                    return gridItem.HeaderObject.SupportedProducts.Keys.Any(key => selectedInventoryTypes.Contains(key));
                });

            if (string.IsNullOrWhiteSpace(_filter))
            {
                return inventoriesByInventoryTypeFiltered?.Distinct();
            }
            else
            {
                // Each filter pass with non-blank text logs a search telemetry action, so
                // re-filtering logs again.
                TelemetryService.TrackActionEvent(new SearchTextTelemetryAction(_filter));

                // Matching is case-insensitive and by substring. A row matches on its inventory
                // name, on a product key, or on having a booking whose company name contains the
                // text.
                filteredCompanies = _bookings?.Where(booking => booking?.CompanyName?.ToLowerInvariant().Contains(_filter.ToLowerInvariant()) == true)?.Select(booking => booking?.InventoryId.ToString())?.Distinct();

                return inventoriesByInventoryTypeFiltered?.Where(x => x.HeaderObject.InventoryName.ToLowerInvariant().Contains(_filter.ToLowerInvariant()) ||
 x.HeaderObject.SupportedProducts.Any(y => y.Key.ToLowerInvariant().Contains(_filter.ToLowerInvariant())) ||
                                                                                filteredCompanies.Contains(x.HeaderObject.InventoryId)).Distinct();
            }
        }

        /// <summary>
        /// Failures are not rethrown. Busy is cleared and the error tracked, so callers such as
        /// ExecuteChangePeriod carry on.
        /// </summary>
        internal async Task LoadData(DateTime startDate, bool reloadInventories = true)
        {
            try
            {
                // Clearing the headers and the cached rows first makes
                // ExecuteFilterInventoriesCommand a no-op while the load runs.
                Columns = null;
                _allInventoryData = null;

                PrepareGuideGrid(startDate);

                // The fetch uses the raw range rather than the actual one: the whole day from
                // midnight in Daily, and a RangeTo of midnight for 6months and Yearly.
                await GetCentreInventories(RangeFrom, _rangeTo, reloadInventories).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await SetIsBusy(false).ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets RangeFrom, which also moves SelectedDate, then RangeTo and the column headers for
        /// the current view. Headers are assigned last, so ColumnsCount is raised with the new
        /// range in place. An unknown view type leaves RangeTo unchanged and produces no headers.
        /// </summary>
        internal void PrepareGuideGrid(DateTime startDate)
        {
            RangeFrom = startDate;

            var columnsTitles = new List<InventoryCalendarColumn>();

            var date = startDate;

            switch (ViewTypeSelected)
            {
                case "Daily":
                    // Ten hourly headers, 8 through 17, match the 08:00–18:00 actual range.
                    RangeTo = startDate.AddDays(1).AddSeconds(-1);
                    for (var i = 8; i < 18; i++)
                    {
                        columnsTitles.Add(new InventoryCalendarColumn(i.ToString(), startDate.Date.AddHours(i)));
                    }
                    break;

                case "Weekly":
                    // RangeTo is one second before the eighth day, so the loop yields exactly 7
                    // day headers.
                    RangeTo = startDate.Date.AddDays(7).AddSeconds(-1);
                    while (date.Date <= RangeTo.Date)
                    {
                        columnsTitles.Add(new InventoryCalendarColumn($"{date:dd MMM}", date));
                        date = date.AddDays(1);
                    }
                    break;

                case "Monthly":
                    RangeTo = startDate.Date.AddDays(31).AddSeconds(-1);

                    var count = 0;
                    while (date.Date <= RangeTo.Date)
                    {
                        // Only every other day gets a label to keep 31 narrow columns readable.
                        // From the 1st the labels run "1", "", "3" and so on.
                        var formatedDate = count % 2 == 0 ? $"{date.Day}" : string.Empty;
                        columnsTitles.Add(new InventoryCalendarColumn(formatedDate, date));
                        date = date.AddDays(1);
                        count++;
                    }
                    break;

                case "6months":
                    // RangeTo is the same day six months on, and the month headers come from
                    // GetMonthlyColumns, which reads the RangeTo just set.
                    RangeTo = startDate.Date.AddMonths(6);
                    columnsTitles.AddRange(GetMonthlyColumns());
                    break;

                case "Yearly":
                    RangeTo = startDate.Date.AddMonths(12);
                    columnsTitles.AddRange(GetMonthlyColumns());
                    break;
            }

            OnPropertyChanged(nameof(DateRangeDescription));

            Columns = columnsTitles;
        }

        /// <summary>
        /// The go-to-today command depends on IsBusy, so its enabled state is refreshed on the main
        /// thread at every busy change.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            var result = base.SetIsBusy(busy);
            Device.BeginInvokeOnMainThread(() => { GoToTodayCommand?.ChangeCanExecute(); });
            return result;
        }

        /// <summary>
        /// Yields one header per calendar month from RangeFrom to RangeTo, with the last one
        /// clipped to RangeTo. A six-month view starting on the 15th gives a first column from the
        /// 15th to that month's end, five full months, and a seventh column from the 1st to the
        /// 15th.
        /// </summary>
        private IEnumerable<InventoryCalendarColumn> GetMonthlyColumns()
        {
            DateTime currentDate = RangeFrom;

            while (currentDate.Date <= RangeTo.Date)
            {
                // December is handled apart, because building month 13 for the next month's start
                // would fail.
                DateTime endDate = currentDate.Month < 12
                    ? new DateTime(currentDate.Year, currentDate.Month + 1, 1).AddDays(-1)
                    : new DateTime(currentDate.Year, 12, 31);

                if (endDate > RangeTo)
                {
                    endDate = RangeTo;
                }

                var column = new InventoryCalendarColumn(currentDate.Date.ToString("MMM"), currentDate, endDate);

                yield return column;

                // The next header starts the day after this one ends, so the headers never
                // overlap.
                currentDate = endDate.AddDays(1);
            }
        }

        /// <summary>
        /// Clears chips, search text and applied options unless the meeting-room flag is set. The
        /// flag is always reset, so only the first load after meeting-room navigation keeps the
        /// filter.
        /// </summary>
        private void CleanFiltersApplied()
        {
            if (!_initializeMeetingRoom)
            {
                FiltersApplied = new ObservableCollection<Option>();
                Filter = string.Empty;
                _appliedFilterOptions = null;
            }

            _initializeMeetingRoom = false;
        }

        /// <summary>
        /// Company ids are made distinct and split into chunks of 300. One name request per chunk
        /// runs concurrently, and the results are merged into one map once all requests finish.
        /// </summary>
        private async Task<Dictionary<long, string>> GetAccountsNames(IEnumerable<BookingDto> bookings)
        {
            var allCompaniesIds = bookings.Select(x => x.CompanyId).Distinct().ToList();
            var companiesIdsSeparated = allCompaniesIds.ChunkBy(300);

            var tasks = new List<Task<Dictionary<long, string>>>();

            foreach (var companiesIds in companiesIdsSeparated)
            {
                tasks.Add(ManagerService.GetAccountsNamesByTitanId(companiesIds));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            return tasks.SelectMany(x => x.Result).ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
