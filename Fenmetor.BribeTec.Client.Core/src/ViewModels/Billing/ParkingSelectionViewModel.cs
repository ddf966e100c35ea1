/*
 * Drives a parking-selection screen that shows a year of parking inventory as rows of booking
 * cells beneath month columns. Navigating in reads the preferred parking and start date, loads the
 * customer context and calls LoadData. LoadData builds the month columns and then
 * GetCentreParkingInventories, which fetches inventories and bookings and turns them into rows.
 * Filter narrows the shown rows from the full cached set, tapping a row selects it, and
 * ChangePeriodCommand shifts the window by a year. ContinueCommand refreshes business rules when
 * the chosen parking differs from the preferred one, then navigates on with the chosen inventory
 * id and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data.Billing;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public class ParkingSelectionViewModel : BaseViewModel
    {
        private const int ParkingProductTypeId = 7000;
        private readonly IFormatSource _dateTimeFormatSource;
        private readonly IBilingMetadataService _parkingMetadataService;
        /// <summary>
        /// Static, so one change-period load runs at a time across every instance of this view
        /// model; ExecuteChangePeriod drops requests while it is held.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Always true here; it is passed as the changeBooking parameter when
        /// CustomerBookingsViewModel is opened.
        /// </summary>
        private readonly bool _changeBooking;
        private List<RowGridItem> _parkingsToShow;
        private List<InventoryCalendarColumn> _columns;
        private string _filter;
        private DateTime _rangeFrom;
        /// <summary>
        /// Preferred parking passed in by navigation. Its Id is compared with row InventoryName to
        /// preselect a row, to sort that row first, and to decide whether business rules must be
        /// fetched again.
        /// </summary>
        private InventoryDto _firstAvailableParking;
        private DateTime _rangeTo;
        private RowGridItem _selectedParking;
        /// <summary>
        /// Full set of rows from the last load; Filter always narrows from this rather than from
        /// ParkingsToShow, so clearing the filter brings back every row.
        /// </summary>
        private List<RowGridItem> _allParkingData;
        private BusinessRulesMetadataDto _businessRules;
        /// <summary>
        /// Starts true so the first navigation loads data. It is set true again when a start date
        /// arrives and cleared after a load, so returning from later pages keeps the current grid.
        /// </summary>
        private bool _reloadParkings;
        private RelationshipBooking _selectedBooking;

        public ParkingSelectionViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IToastMessageHelper toastMessageHelper,
            IApiService managerService,
            IBilingMetadataService parkingMetadataService,
            IDialogService dialogService,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translatorService,
            ITelemetryService telemetryService) :
            base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("SelectParking");
            RangeFrom = DateTime.Today;
            RangeTo = DateTime.Today.AddYears(1);
            _parkingMetadataService = parkingMetadataService;
            Category = CategoryType.Parking;

            _reloadParkings = true;
            _changeBooking = true;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            // Continue is enabled only with a selection and while idle; the SelectedParking,
            // BusinessRules and SetIsBusy paths call ChangeCanExecute so the button state follows
            // them.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand,
               () => SelectedParking != null && !IsBusy);
            ChangeOfficeSelectedCommand = new AsyncCommand(ExecuteOfficeSelectedCommandAsync);
            ChangeContextContactCommand = new AsyncCommand(ExecuteChangeContactCommandAsync);
            // The command parameter is converted with Convert.ToInt32, and its sign picks the
            // direction of the year shift.
            ChangePeriodCommand = new Command(async (period) => await ExecuteChangePeriod(Convert.ToInt32(period)).ConfigureAwait(false));
            ParkingItemTappedCommand = new Command(obj => ExecuteParkingItemTappedCommand(obj as RowGridItem));
        }

        public Command ParkingItemTappedCommand { get; private set; }
        public AsyncCommand ChangeOfficeSelectedCommand { get; private set; }
        public AsyncCommand ChangeContextContactCommand { get; private set; }
        public Command ChangePeriodCommand { get; private set; }
        public AsyncCommand ContinueCommand { get; set; }
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SearchNewParkingBooking;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.CentreBanner;

        public List<InventoryCalendarColumn> Columns
        {
            get => _columns;
            set
            {
                // ColumnsCount is derived from the range, so a change notice is raised here for
                // bindings that read it together with the columns.
                if (SetProperty(ref _columns, value))
                {
                    OnPropertyChanged(nameof(ColumnsCount));
                }
            }
        }

        public BusinessRulesMetadataDto BusinessRules
        {
            get => _businessRules;
            set
            {
                if (SetProperty(ref _businessRules, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public RelationshipBooking SelectedBooking
        {
            get => _selectedBooking;
            set
            {
                SetProperty(ref _selectedBooking, value);
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                // Ignored while a load is running. Matching is a case-insensitive substring test
                // on InventoryName; an empty filter keeps every row because any string contains
                // the empty string.
                if (SetProperty(ref _filter, value) && !IsBusy)
                {
                    ParkingsToShow = new List<RowGridItem>((_allParkingData ?? new List<RowGridItem>()).Where(
                            x => x.HeaderObject.InventoryName.ToLowerInvariant().Contains(_filter.ToLowerInvariant())));
                }
            }
        }

        public DateTime RangeFrom
        {
            get => _rangeFrom;
            set => SetProperty(ref _rangeFrom, value);
        }

        public DateTime RangeTo
        {
            get => _rangeTo;
            set
            {
                // DateRangeDescription is refreshed only here, so LoadData sets RangeFrom before
                // RangeTo to get both ends into the text.
                if (SetProperty(ref _rangeTo, value))
                {
                    OnPropertyChanged(nameof(DateRangeDescription));
                }
            }
        }

        /// <summary>
        /// Counts days inclusively: 15 March to 15 March of the next year, 365 days apart with no
        /// leap day, gives 366.
        /// </summary>
        public int ColumnsCount => (RangeTo - RangeFrom).Days + 1;
        public List<RowGridItem> ParkingsToShow
        {
            get => _parkingsToShow;
            set => SetProperty(ref _parkingsToShow, value);
        }

        public RowGridItem SelectedParking
        {
            get => _selectedParking;
            set
            {
                // Clears the flag on the previous row before the swap and sets it on the new row
                // afterwards, so this setter leaves only the current row flagged. Setting the same
                // row again briefly clears the flag and then restores it.
                if (_selectedParking != null)
                {
                    _selectedParking.IsSelected = false;
                }

                if (SetProperty(ref _selectedParking, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (_selectedParking != null)
                {
                    _selectedParking.IsSelected = true;
                }
            }
        }

        public string DateRangeDescription => $"{RangeFrom.ToString(_dateTimeFormatSource.GetFormat())} - {RangeTo.ToString(_dateTimeFormatSource.GetFormat())}";

        /// <summary>
        /// Fetches inventories and then bookings for the window, turns them into rows, and
        /// preselects the row whose InventoryName equals the preferred parking's Id. Any failure is
        /// logged and reported in a dialog, and the finally block clears busy on every path.
        /// </summary>
        public async Task GetCentreParkingInventories(DateTime from, DateTime to)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                var parkings = await GetInventories(from, to, ParkingProductTypeId).ConfigureAwait(false);
                var bookings = await BookingHelper.GetBookings(ManagerService, SelectedCentreLocation?.LocationNumber, from, to, ParkingProductTypeId).ConfigureAwait(false);
                var centreParkings = new List<InventoryDto>();
                centreParkings.AddRange(parkings);

                var totalBookings = new List<BookingDto>();
                totalBookings.AddRange(bookings);

                // Rows keep the inventory order from GetInventories, so the preferred parking
                // comes first.
                _allParkingData = TransformInventoriesToDisplayData(totalBookings, centreParkings.Select(Inventory.FromDto).ToList());
                ParkingsToShow = new List<RowGridItem>(_allParkingData);

                // FirstOrDefault leaves the selection null when no row name matches.
                SelectedParking = ParkingsToShow.FirstOrDefault(x => x.HeaderObject.InventoryName == _firstAvailableParking.Id);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Navigation parameters are read before loading, so a passed start date becomes the
        /// RangeFrom used by LoadData.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            if (navigationParameters.TryGetValue("parkingInventory", out InventoryDto parkingInventory))
            {
                _firstAvailableParking = parkingInventory;
            }

            if (navigationParameters.TryGetValue("StartDateParking", out DateTime initialdate))
            {
                RangeFrom = initialdate;
                _reloadParkings = true;
            }

            try
            {
                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

                // Picks the related booking flagged as selected; its EndDate is the upper bound
                // that ExecuteChangePeriod allows.
                SelectedBooking = _parkingMetadataService?.BusinessRulesMetadata?.RelatedBookings?.FirstOrDefault(x => x.IsSelected);

                // Without a selected account id, the view goes back to CategoryViewModel and skips
                // loading.
                if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
                {
                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                    return;
                }

                if (_reloadParkings)
                {
                    await LoadData(RangeFrom).ConfigureAwait(false);
                    _reloadParkings = false;
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The base task may complete off the UI thread, so the continuation posts
            // ChangeCanExecute to the main thread; ContinueWith runs whether or not the base task
            // faulted.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContinueCommand?.ChangeCanExecute();
                });
            });
        }

        private static int GetDaysBetweenDates(DateTime startDate, DateTime endDate)
        {
            // TimeSpan.Days truncates, so 10 March 00:00 to 11 March 23:00 gives 1.
            return endDate.Subtract(startDate).Days;
        }

        private async Task ExecuteChangeContactCommandAsync()
        {
            try
            {
                // Passes the current account so the contact picker opens for that same account,
                // flagged as a context change.
                var selectedAccount = new AccountSearchResult(Context?.SelectedAccount);
                var parameters = new NavigationParameters
                {
                    { "changeContactContext", true },
                    { "selectedAccount", selectedAccount }
                };
                await NavigationService.NavigateAsync<ContactPickerViewModel>(parameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
        }

        private async Task ExecuteOfficeSelectedCommandAsync()
        {
            var parameters = new NavigationParameters { { "changeBooking", _changeBooking } };
            await NavigationService.NavigateAsync<CustomerBookingsViewModel>(parameters).ConfigureAwait(false);
        }

        private async Task ExecuteContinueCommand()
        {
            // Busy is set first so the can-execute check disables the button and row taps are
            // blocked during the rule lookup and navigation.
            await SetIsBusy(true);
            ContinueCommand.ChangeCanExecute();
            
            try
            {
                // A false result means no business rules came back and a message was already
                // shown, so navigation is skipped.
                var result = await SetBusinessRules();
                if (result)
                {
                    var parameters = new NavigationParameters
                    {
                        { "SelectedParkingInventoryId", SelectedParking?.HeaderObject?.InventoryId },
                        { "SelectedParkingInventoryName", SelectedParking?.HeaderObject?.InventoryName }
                    };

                    await NavigationService.NavigateAsync<AddParkingBillingViewModel>(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task<bool> SetBusinessRules()
        {
            // Rules are fetched again only when the chosen parking is not the preferred one and
            // the stored metadata has no override start date; otherwise the stored metadata stays
            // and true is returned.
            if ((_firstAvailableParking?.Id != SelectedParking?.HeaderObject.InventoryName) && (!_parkingMetadataService.BusinessRulesMetadata.OverrideStartDate.HasValue))
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // RelatedBookings is saved before ClearMetadata and put back on the rebuilt
                // metadata, so the booking chosen earlier survives the rule refresh.
                var selectedBookingTemp = _parkingMetadataService.BusinessRulesMetadata.RelatedBookings;
                _parkingMetadataService.ClearMetadata();
                BusinessRules = await ManagerService.GetBusinessRule(SelectedCentreLocation?.LocationNumber, Context?.SelectedAccount?.Id, "970", null, null, ParkingProductTypeId.ToString(), SelectedParking.HeaderObject.InventoryId, null, null).ConfigureAwait(false);

                if (BusinessRules == null)
                {
                    // Busy is cleared here as well as in the caller's finally block.
                    await DialogService.DisplayMessage(AppResources.ErrorLabel, Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    await SetIsBusy(false).ConfigureAwait(false);
                    return false;
                }

                var businessRules = BuildMetadata.CreateMetadata(BusinessRules, true, false, null, 0);
                businessRules.RelatedBookings = selectedBookingTemp;
                _parkingMetadataService.CreateMetadata(businessRules);
            }

            return true;
        }

        private async Task ExecuteChangePeriod(int direction)
        {
            // A tap while a load holds the semaphore returns at once instead of queuing another
            // shift.
            if (_semaphore.CurrentCount == 0)
            {
                return;
            }

            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Moves the window start by 365 days per unit of direction; from 1 June, a
                // direction of 1 gives 1 June of the next year, or 31 May when a leap day falls in
                // between.
                var changeDate = RangeFrom.AddDays(direction * 365);
                // The new start must be no earlier than today and no later than the selected
                // booking's end. With no selected booking, the lifted comparison with null is
                // false, so nothing loads.
                if (DateTime.Today <= changeDate && changeDate <= SelectedBooking?.EndDate)
                {
                    await LoadData(changeDate).ConfigureAwait(false);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Splits the year from startDate into month columns. For example, from 15 March the
        /// columns run 15–31 March, then each full month through February, then 1–15 March of the
        /// next year, 13 in all; the loop stops once day passes RangeTo.
        /// </summary>
        private async Task LoadData(DateTime startDate)
        {
            RangeFrom = startDate;

            var columns = new List<InventoryCalendarColumn>();
            var day = startDate;
            RangeTo = startDate.Date.AddYears(1);

            while (day.Date <= RangeTo.Date)
            {
                // December is handled apart because Month + 1 would be 13, which the DateTime
                // constructor rejects.
                DateTime endDate = day.Month < 12 ? new DateTime(day.Year, day.Month + 1, 1).AddDays(-1) : new DateTime(day.Year, 12, 31);
                // Clamps the last column so it ends at the window end.
                if (endDate > RangeTo)
                {
                    endDate = RangeTo;
                }

                var column = new InventoryCalendarColumn(day.Date.ToString("MMM"), day, endDate);
                columns.Add(column);
                day = endDate.AddDays(1);
            }

            Columns = columns;

            // Rows are fetched only after Columns is set, because CreateInventoryRow reads the
            // RangeFrom, RangeTo and ColumnsCount values set above.
            await GetCentreParkingInventories(RangeFrom, RangeTo).ConfigureAwait(false);
        }

        private async Task<IEnumerable<InventoryDto>> GetInventories(DateTime from, DateTime to, int productTypeId)
        {
            var inventoryItems = await ManagerService.GetCentreInventories(SelectedCentreLocation?.LocationNumber, from, to, productTypeId, true).ConfigureAwait(false);
            // Ordering descending on a bool puts true first, so the preferred parking leads and
            // the rest follow by Id.
            return inventoryItems.OrderByDescending(x => x.Id == _firstAvailableParking.Id).ThenBy(x => x.Id);
        }

        private List<RowGridItem> TransformInventoriesToDisplayData(IEnumerable<BookingDto> bookings,
            IEnumerable<Inventory> parkings)
        {
            var result = new List<RowGridItem>();

            foreach (var inv in parkings)
            {
                // Bookings are matched to inventories by comparing InventoryId as strings.
                // Bookings that start and end on the same date and end before 08:00 are dropped;
                // for example, 00:00–07:30 on one day is removed, while 00:00–08:00 stays.
                var relatedBookings = bookings.Where(x => x.InventoryId.ToString() == inv.InventoryId).Where(item => !(item.StartDate.Date == item.EndDate.Date && item.EndDate.Hour < 8));
                var bookingDetails = new List<BookingDetails>();
                foreach (var booking in relatedBookings)
                {
                    var bookingRow = BookingDetails.FromDto(booking, _dateTimeFormatSource);
                    bookingDetails.Add(bookingRow);
                }
                result.Add(CreateInventoryRow(inv, bookingDetails));
            }

            return result;
        }

        private RowGridItem CreateInventoryRow(Inventory inventory, IEnumerable<BookingDetails> relatedBookings)
        {
            // ColumnsCount here is the day count of the window, not the number of month columns;
            // BookingHelper places each cell against RangeFrom and RangeTo.
            var row = new RowGridItem
            {
                ColumnsCount = ColumnsCount,
                HeaderObject = inventory,
                IncludeHeader = true,
                GridItems = relatedBookings.Select(x => BookingHelper.CreateBookingCell(x, RangeFrom, RangeTo)),
            };

            return row;
        }

        private void ExecuteParkingItemTappedCommand(RowGridItem item)
        {
            // Taps are ignored while busy, so the selection cannot change during a load or the
            // continue step.
            if (!IsBusy)
            {
                SetSelectedParkingIfAvailable(item.HeaderObject);
            }
        }

        private void SetSelectedParkingIfAvailable(Inventory headerObject)
        {
            // SingleOrDefault expects inventory names to be unique among the shown rows and throws
            // when two of them match.
            var parking = ParkingsToShow?.SingleOrDefault(x => x?.HeaderObject?.InventoryName == headerObject?.InventoryName);
            // A row is selectable when its booked days do not exceed the window length: in a
            // 365-day window, 400 booked days rejects the tap, while 365 still accepts it.
            if (parking != null && GetNumberOfBookedDays(parking) <= GetDaysBetweenDates(RangeFrom, RangeTo))
            {
                parking.IsSelected = true;
                SelectedParking = parking;
            }
        }

        private int GetNumberOfBookedDays(RowGridItem selectedParkingHeader)
        {
            int bookedDays = 0;

            foreach (var item in selectedParkingHeader.GridItems)
            {
                // Each grid item is read as a GridItemBookingDetails to reach its booking dates.
                var bookingDetails = (item as GridItemBookingDetails).BookingDetails;

                // A booking that starts on or before RangeFrom has its start set to RangeFrom on
                // the BookingDetails itself, so only days inside the window are counted.
                if (bookingDetails.StartDate <= RangeFrom)
                {
                    bookingDetails.StartDate = RangeFrom;
                }

                // Each booking adds its truncated whole-day span, and overlapping bookings are
                // each counted in full.
                bookedDays += GetDaysBetweenDates(bookingDetails.StartDate, bookingDetails.EndDate);
            }

            return bookedDays;
        }
    }
}
