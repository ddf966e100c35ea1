/*
 * Drives a page where the user picks one inventory from a year-long calendar grid while amending
 * an agreement. On arrival it reads the agreement, product types, requested availability range and
 * optional contact from the navigation parameters. It then builds monthly columns, fetches
 * availability for the requested range, and loads inventories and bookings for the displayed year,
 * one request per product type, turning them into sorted rows. The filter narrows those rows by
 * inventory name, supported product key or booking company name. Continue completes the caller's
 * awaited task with the chosen inventory and navigates back, and leaving by any other route
 * completes it with null; changing the period shifts the window by a year and reloads.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Telemetry;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory
{
    public class AmendAgreementSelectInventoryViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies the single date format used both for the range description and for formatting
        /// booking details.
        /// </summary>
        private readonly IFormatSource _dateTimeFormatSource;
        /// <summary>
        /// Static, so it is shared by every instance of this view model; period changes that arrive
        /// while a reload holds it are dropped rather than queued.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1);

        private string _filter;
        private List<InventoryCalendarColumn> _columns;
        private DateTime _rangeFrom;
        private DateTime _rangeTo;
        private ObservableCollection<RowGridItem> _inventoriesToShow;
        /// <summary>
        /// Bookings for every supported product in the displayed window, kept so the filter can
        /// match on company names.
        /// </summary>
        private List<BookingDto> _allBookings;
        /// <summary>
        /// Unfiltered rows for the displayed window; null until the first load finishes, which
        /// makes the filter a no-op before then.
        /// </summary>
        private List<RowGridItem> _allInventoriesRows;
        private RowGridItem _selectedInventory;
        private int[] _supportedProducts;
        /// <summary>
        /// Completed either with the chosen selection by Continue or with null when the page is
        /// left, so the caller awaiting it is released in both cases.
        /// </summary>
        private TaskCompletionSource<InventorySelection> _callerPageAwaitTaskCompletionSource;
        private Agreement _agreement;
        /// <summary>
        /// Inventories free in the requested availableFrom–availableTo range, fetched once on
        /// arrival; rows are selectable only when their inventory and product appear here.
        /// </summary>
        private IEnumerable<InventoryDto> _availability;
        private Contact _contact;

        #endregion


        #region Constructor
        public AmendAgreementSelectInventoryViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiManagerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator,
                telemetryService, dialogService)
        {

            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            Title = Translator.Translate(AppResources.SelectInventory);

            Category = CategoryType.Centre;

            OpenCalendarGuideCommand = new Command(ExecuteOpenCalendarGuideCommand);

            FilterCommand = new AsyncCommand(FilterItems);

            // Continue needs both an idle page and a selected row, so SetIsBusy and the
            // SelectedInventory setter both re-raise its CanExecute.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync, () => !IsBusy && SelectedInventory != null);

            // The lambda does not return the task, so a failure in the period change is not
            // observed by the command.
            ChangePeriodCommand = new Command<string>(async s => await ExecuteChangePeriodCommand(s).ConfigureAwait(false));

            SelectInventoryCommand = new Command(obj => ExecuteSelectInventoryCommand(obj as RowGridItem),
                obj => CanExecuteSelectInventoryCommand(obj as RowGridItem));
        }

        #endregion


        #region Commands
        public AsyncCommand FilterCommand { get; }

        public ICommand SelectInventoryCommand { get; }

        public Command OpenCalendarGuideCommand { get; }

        public Command ChangePeriodCommand { get; }
        #endregion

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.TelemetryAmendAgreementSelectInventory;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.TelemetryAmendAgreement;
        #region Public properties

        public DateTime RangeFrom
        {
            get => _rangeFrom;
            set
            {
                // The description and column count both derive from the range ends, so their
                // change notifications are raised whenever either end changes.
                if (SetProperty(ref _rangeFrom, value))
                {
                    OnPropertyChanged(nameof(DateRangeDescription));
                    OnPropertyChanged(nameof(ColumnsCount));
                }
            }
        }

        /// <summary>
        /// Counts calendar days inclusively, for example a window whose ends are 365 days apart
        /// gives 366; each row receives this value to size its booking cells.
        /// </summary>
        public int ColumnsCount => (RangeTo - RangeFrom).Days + 1;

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

        public RowGridItem SelectedInventory
        {
            get => _selectedInventory;

            set
            {
                // The previous row is unflagged before assignment and the new one flagged after
                // it, so at most one row shows as selected; re-selecting the same row leaves it
                // flagged.
                if (_selectedInventory != null)
                {
                    _selectedInventory.IsSelected = false;
                }

                if (SetProperty(ref _selectedInventory, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (_selectedInventory != null)
                {
                    _selectedInventory.IsSelected = true;
                }
            }
        }

        public ObservableCollection<RowGridItem> InventoriesToShow
        {
            get =>  _inventoriesToShow?.ToObservableCollection();
            set => SetProperty(ref _inventoriesToShow, value);
        }

        public DateTime RangeTo
        {
            get => _rangeTo;
            set
            {
                if (SetProperty(ref _rangeTo, value))
                {
                    OnPropertyChanged(nameof(DateRangeDescription));
                    OnPropertyChanged(nameof(ColumnsCount));
                }
            }
        }

        public string DateRangeDescription
            => RangeFrom.ToString(_dateTimeFormatSource.GetFormat()) + " - " + RangeTo.ToString(_dateTimeFormatSource.GetFormat());

        public List<InventoryCalendarColumn> Columns
        {
            get => _columns;
            set => SetProperty(ref _columns, value);
        }

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        #endregion


        #region Public methods

        public AsyncCommand ContinueCommand { get; private set; }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Selection needs an account location for the inventory and booking requests, so
            // without a selected account id the page returns to the navigation item page.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
                return;
            };

            // A direct cast, so this page must be opened with awaitable parameters carrying an
            // InventorySelection result or an InvalidCastException is thrown.
            var awaitableNavigationParameters =  (AwaitableNavigationParameters<InventorySelection>) navigationParameters;

            if (navigationParameters.TryGetValue<Agreement>("agreement", out var agreement))
            {
                Agreement = agreement;
            }
            else
            {
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
                return;
            }

            // A missing product list becomes empty, which means no inventory, availability or
            // booking requests are made and the grid stays empty.
            if (!navigationParameters.TryGetValue("productTypesToLoad", out _supportedProducts))
            {
                _supportedProducts = new int[0];
            }

            // Both range ends are required; without either the page navigates straight back.
            if (!navigationParameters.TryGetValue("availableFrom", out DateTime availableFrom))
            {
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
                return;
            }

            if (!navigationParameters.TryGetValue("availableTo", out DateTime availableTo))
            {
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
                return;
            }

            if(navigationParameters.TryGetValue("contact", out Contact contact))
            {
                Contact = contact;
            }

            _callerPageAwaitTaskCompletionSource = awaitableNavigationParameters.TaskCompletionSource;

            RangeFrom = availableFrom;
            // The displayed window always spans one year from availableFrom; availableTo only
            // bounds the availability query.
            RangeTo = RangeFrom.AddYears(1);

            // Availability must be loaded before the rows are built, because CreateInventoryRow
            // reads _availability to set CanBeSelected.
            await LoadColumns().ConfigureAwait(false);
            _availability = await GetAvailability(availableFrom, availableTo).ConfigureAwait(false);
            await LoadAllInventoriesWithItsData(RangeFrom, RangeTo).ConfigureAwait(false);
        }

        public override async Task<bool> OnNavigatingAway()
        {
            // If Continue already set a selection, this TrySetResult is ignored and the caller
            // keeps the selection.
            _callerPageAwaitTaskCompletionSource?.TrySetResult(null);
            return true;
        }

        protected override async Task SetIsBusy(bool busy)
        {
            await base.SetIsBusy(busy);
            ContinueCommand.ChangeCanExecute();
        }

        #endregion


        #region Commands execution

        protected async Task ExecuteContinueAsync()
        {
            // Throws if the inventory id is not an integer or if the inventory has no
            // configurations, since int.Parse and First are used.
            Inventory inventory = SelectedInventory.HeaderObject;
            var selection = new InventorySelection
            {
                InventoryId = int.Parse(inventory.InventoryId),
                InventoryName = inventory.InventoryName,
                ProductTypeId = inventory.Configurations.First().ProductTypeId,
                ProductTypeDescripton = inventory.Configurations.First().ProductDescription,
            };

            // The result is set before navigating back so the null result set on leaving cannot
            // replace it.
            _callerPageAwaitTaskCompletionSource.TrySetResult(selection);

            await NavigationService.NavigateBackAsync().ConfigureAwait(false);
        }

        private void ExecuteSelectInventoryCommand(RowGridItem item)
        {
            SelectedInventory = item;
        }

        private bool CanExecuteSelectInventoryCommand(RowGridItem gridItemToSelect)
        {
            // Rows without a header inventory can never be selected, whatever their CanBeSelected
            // flag says.
            if (gridItemToSelect?.HeaderObject == null)
            {
                return false;
            }

            return gridItemToSelect.CanBeSelected;
        }

        private async Task ExecuteChangePeriodCommand(string directionAsString)
        {
            // Returns at once if another period change holds the semaphore, so rapid taps do not
            // stack up year shifts.
            if (Semaphore.CurrentCount == 0)
            {
                return;
            }

            await Semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // A non-numeric argument leaves the range untouched; the finally block still
                // releases the semaphore.
                if (!int.TryParse(directionAsString, out int direction))
                {
                    return;
                }

                // Any positive value moves one year forward; zero or negative moves one year back.
                if (direction > 0)
                {
                    RangeFrom = RangeFrom.AddYears(1);
                    RangeTo = RangeTo.AddYears(1);
                }
                else
                {
                    RangeFrom = RangeFrom.AddYears(-1);
                    RangeTo = RangeTo.AddYears(-1);
                }

                // The rows are about to be rebuilt, so the old selection is cleared and Continue
                // is disabled until a new pick.
                SelectedInventory = null;

                await LoadColumns().ConfigureAwait(false);
                await LoadAllInventoriesWithItsData(RangeFrom, RangeTo).ConfigureAwait(false);
            }
            finally
            {
                Semaphore.Release();
            }
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Builds one column per calendar month from RangeFrom up to the day before RangeTo,
        /// clipping the last to RangeTo; for a window from 15 March to 15 March a year later this
        /// gives 15–31 March, eleven full months, then 1–15 March, thirteen columns.
        /// </summary>
        private async Task LoadColumns()
        {
            await SetIsBusy(true).ConfigureAwait(false);

            var columns = new List<InventoryCalendarColumn>();

            for (var day = RangeFrom; day.Date <= RangeTo.Date.AddDays(-1);)
            {

                // December is handled separately because month + 1 would be 13, which the DateTime
                // constructor rejects.
                var endDate = day.Month < 12 ? new DateTime(day.Year, day.Month + 1, 1).AddDays(-1) : new DateTime(day.Year, 12, 31);
                if (endDate > RangeTo)
                {
                    endDate = RangeTo;
                }

                // The header is the abbreviated month name of the column's first day in the
                // current culture.
                var column = new InventoryCalendarColumn(day.Date.ToString("MMM"), day, endDate);

                columns.Add(column);
                day = endDate.AddDays(1);
            }
            Columns = columns;

            await SetIsBusy(false).ConfigureAwait(false);
        }

        private List<RowGridItem> TransformInventoriesToDisplayData(IEnumerable<BookingDto> bookings, IEnumerable<InventoryDto> inventories)
        {
            var rows = new List<RowGridItem>();
            // The same inventory is fetched once per product type, so an id seen exactly twice
            // marks an inventory offered under two products whose rows need telling apart; ids
            // seen once or more than twice are not marked.
            var companiesWithMultipleProducts = inventories.GroupBy(k => k.Id).Where(k => k.Count() == 2).Select(k => k.Key).Distinct().ToList();

            //process each inventory
            foreach (var inventory in inventories)
            {
                var row = new RowGridItem();

                //get related bookings for the inventory
                var companyBookings = bookings.Where(x => x.InventoryId.ToString() == inventory.Id).Where(item => item.StartDate.Date != item.EndDate.Date || item.EndDate.Hour >= 8);
                var relatedBookings = new List<BookingDetails>();
                foreach (var booking in companyBookings)
                {
                    var item = BookingDetails.FromDto(booking, _dateTimeFormatSource);
                    relatedBookings.Add(item);
                }

                rows.Add(CreateInventoryRow(inventory, relatedBookings, companiesWithMultipleProducts.Contains(inventory.Id)));
            }


            // Sorted after any product suffix has been added, so both product rows of one
            // inventory sort together by name.
            var output = rows.OrderBy(k => k.HeaderObject.InventoryName).ToList();

            return output;
        }

        private RowGridItem CreateInventoryRow(InventoryDto inventoryDto, IEnumerable<BookingDetails> relatedBookings, bool hasMultipleProductTypes)
        {
            // A row is selectable only when availability holds the same inventory id under the
            // same first product type, so each product row of an inventory is judged on its own.
            var output = new RowGridItem
            {
                ColumnsCount = ColumnsCount,
                HeaderObject = Inventory.FromDto(inventoryDto),
                IncludeHeader = true,
                //Add booking Cells
                GridItems = relatedBookings.Select(x =>
                    BookingHelper.CreateBookingCell(x, RangeFrom, RangeTo)).ToList(),
                CanBeSelected = _availability.Any(k => k.Id == inventoryDto.Id && k.SourceProduct.First() == inventoryDto.SourceProduct.First())
            };

            if (hasMultipleProductTypes)
            {
                // Appends the first configuration's product description so two rows for the same
                // inventory show different names.
                output.HeaderObject.InventoryName = inventoryDto.Description + " (" + inventoryDto.Configurations?.FirstOrDefault()?.ProductDescription + ")";
            }

            return output;
        }

        private async Task<IEnumerable<InventoryDto>> GetInventories(DateTime from, DateTime to, int productTypeId, bool includeBooked)
        {
            // A null response is treated as no inventories; each returned item is stamped with the
            // requested product type so rows and availability can later be matched per product.
            var result = await ManagerService
                .GetCentreInventories(Context.SelectedAccount.LocationNumber, from, to, productTypeId, includeBooked).ConfigureAwait(false);

            if (result == null)
            {
                return Enumerable.Empty<InventoryDto>();
            }

            foreach (var inventory in result)
            {
                inventory.SourceProduct = new[] { productTypeId };
            }
            return result;
        }

        private async Task<IEnumerable<InventoryDto>> GetAvailability(DateTime startDate, DateTime endDate)
        {
            await SetIsBusy(true).ConfigureAwait(false);

            // One request per product type, excluding booked inventory, all started before any is
            // awaited so they run concurrently.
            var allTasks = new List<Task<IEnumerable<InventoryDto>>>();

            foreach (var productId in _supportedProducts)
            {
                allTasks.Add(GetInventories(startDate, endDate, productId, false));
            }

            await Task.WhenAll(allTasks).ConfigureAwait(false);

            await SetIsBusy(false).ConfigureAwait(false);

            // Results are read after WhenAll completed, so Result does not block; all product
            // lists are flattened into one.
            return allTasks.SelectMany(k => k.Result).ToList();
        }

        private async Task LoadAllInventoriesWithItsData(DateTime from, DateTime to)
        {
            await SetIsBusy(true).ConfigureAwait(false);
            // Clearing the shown rows empties the grid while the new window loads.
            InventoriesToShow = null;

            var inventoriesTasks = _supportedProducts
                .Select(async id =>
                    await GetInventories(from, to, id, includeBooked: true).ConfigureAwait(false))
                .ToList();

            var bookingsTasks = _supportedProducts
                .Select(async id =>
                    await BookingHelper.GetBookings(ManagerService, Context.SelectedAccount.LocationNumber, from, to, id).ConfigureAwait(false))
                .ToList();


            // OfType<Task> upcasts the inventory tasks so both lists can be awaited together; a
            // failure in any request surfaces here before rows are rebuilt.
            await Task.WhenAll(inventoriesTasks.OfType<Task>().Concat(bookingsTasks)).ConfigureAwait(false);

            var inventories = inventoriesTasks.SelectMany(k => k.Result);
            _allBookings = bookingsTasks.SelectMany(k => k.Result).ToList();

            _allInventoriesRows = TransformInventoriesToDisplayData(_allBookings, inventories);

            await SetIsBusy(false).ConfigureAwait(false);

            // Re-applies the current filter text so a period change keeps the user's filter.
            await FilterItems().ConfigureAwait(false);
        }

        private async Task FilterItems()
        {
            if (_allInventoriesRows == null)
            {
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);

            if (string.IsNullOrWhiteSpace(_filter))
            {
                // An empty or blank filter shows every row.
                InventoriesToShow = _allInventoriesRows.ToObservableCollection();
                await SetIsBusy(false).ConfigureAwait(false);
                return;
            }

            // Collects the inventory ids of bookings whose company name contains the filter,
            // ignoring case, so inventories can be found by who booked them.
            var filteredCompanyIds = _allBookings
                ?.Where(booking => booking?.CompanyName?.ToLowerInvariant().Contains(_filter.ToLowerInvariant()) == true)
                .Select(booking => booking?.InventoryId.ToString())
                .Distinct()
                .ToList() ?? new List<string>();

            // A row stays when its name, any supported product key or any matching booking's
            // inventory id matches the filter, all compared case-insensitively.
            var filteredItems = _allInventoriesRows?.Where(x =>
                    x.HeaderObject?.InventoryName?.ToLowerInvariant().Contains(_filter.ToLowerInvariant()) == true ||
                    x.HeaderObject?.SupportedProducts?.Any(y => y.Key.ToLowerInvariant().Contains(_filter.ToLowerInvariant())) == true ||
                    filteredCompanyIds.Contains(x.HeaderObject?.InventoryId)
            ).Distinct();

            InventoriesToShow = filteredItems.ToObservableCollection();

            await SetIsBusy(false).ConfigureAwait(false);
        }

        private void ExecuteOpenCalendarGuideCommand()
        {
            // Opens the calendar availability guide in a dialog with a translated "Guide" title.
            NavigationService.TryDisplayDialogWithContent<CalendarAvailabilityGuideViewModel>(WebUtility.HtmlDecode("thl-question-circle"), Translator.Translate("Guide"), new CalendarAvailabilityGuideViewModel());
        }
        #endregion
    }
}
