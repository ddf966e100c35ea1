/*
 * Drives a screen that lists the current centre's short-stay bookings and lets the user search,
 * filter, sort and pick one before opening its details. On navigation the view model reads the
 * cached centre context. When the centre changed or a reload was requested, it fetches product
 * types, loads bookings for each type in parallel into one shared collection, and attaches host
 * contacts found by a single customer search. Setting Bookings triggers SortAndFilterBookings,
 * which applies the search text and the filter dialog's start time and sorting rule to build
 * FilteredBookings. Continue refetches the chosen booking with its currency, contact and
 * inventory, then navigates to the details page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Bookings holds the full loaded set, while FilteredBookings is what the view shows; the
    /// commands rebuild FilteredBookings from Bookings.
    /// </summary>
    public class BookingSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// One instance lives as long as this view model, so chosen filters, start time and sorting
        /// rule persist between dialog openings and are read on every filtering pass.
        /// </summary>
        private readonly MeetingRoomFilterDialogViewModel _meetingRoomFilterDialogViewModel;
        
        private ObservableCollection<Booking> _bookings;
        private ObservableCollection<Booking> _filteredBookings;
        private Booking _selectedBooking;
        private ObservableCollection<Filter> _filtersApplied;
        private string _filterText;
        /// <summary>
        /// Starts empty, so the first navigation with a non-empty location number counts as a
        /// centre change and loads bookings.
        /// </summary>
        private string _selectedCenter = string.Empty;
        /// <summary>
        /// Set from the navigation parameter or by a centre change, then consumed and reset in
        /// OnNavigatedToAsync before loading.
        /// </summary>
        private bool _reloadBookings = false;

        /// <summary>
        /// Starts as an empty list, so the first LoadBookings fetches the product types.
        /// </summary>
        private IEnumerable<ProductTypeStaticReference> _productTypes = new List<ProductTypeStaticReference>();

        public BookingSelectionViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("ReceiveAVisitor");
            Category = CategoryType.Bookings;

            // The dialog's Apply is wired back to ExecuteApplyCommand, which closes the dialog and
            // reruns filtering on this view model.
            _meetingRoomFilterDialogViewModel = new MeetingRoomFilterDialogViewModel(formatSourceFactory, translator, navigationService)
            {
                Category = CategoryType.Bookings,
                ApplyCommand = new AsyncCommand(ExecuteApplyCommand),
            };

            AddCommand = new Command(async () => await ExecuteAddCommandAsync().ConfigureAwait(false));
            // The Continue button is enabled by CanExecuteContinue; the SelectedBooking setter and
            // SetIsBusy call ChangeCanExecute so its state follows selection and busy changes.
            ContinueCommand = new Command(
                async () => await ExecuteContinueCommandAsync().ConfigureAwait(false),
                () => CanExecuteContinue);
            SearchCommand = new Command<string>(async (string text) => ExecuteSearchCommand(text).ConfigureAwait(false));
            OpenFilterCommand = new Command(async () => await ExecuteOpenFilterCommand().ConfigureAwait(false));
            // Goes through the SelectedBooking setter, so tapping the booking that is already
            // selected deselects it.
            SelectBookingCommand = new Command<Booking>((item) => SelectedBooking = item);
            RemoveFilterCommand = new Command<Filter>(filter => ExecuteRemoveFilterCommand(filter));
        }

        public Command AddCommand { get; set; }

        public Command ContinueCommand { get; set; }

        public Command SearchCommand { get; set; }

        public Command OpenFilterCommand { get; set; }

        public Command<Filter> RemoveFilterCommand { get; set; }

        public Command<Booking> SelectBookingCommand { get; set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.RecordGotBookingLookup;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ReceiveAVisitor;

        public IEnumerable<ProductTypeStaticReference> ProductTypes
        {
            get
            {
                return _productTypes;
            }

            set
            {
                SetProperty(ref _productTypes, value);
            }
        }

        public ObservableCollection<Booking> Bookings 
        { 
            get
            {
                return _bookings;
            }
            
            set
            {
                // Filtering reruns only when a different collection reference is assigned; adding
                // to or removing from the same collection does not refilter.
                if (SetProperty(ref _bookings, value))
                {
                    SortAndFilterBookings(FilterText);
                }
            }
        }

        public ObservableCollection<Booking> FilteredBookings
        {
            get
            {
                return _filteredBookings;
            }

            set
            {
                // IsCollectionEmpty is derived from this collection, so its change is raised with
                // each new filtered collection.
                if (SetProperty(ref _filteredBookings, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                }
            }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }

            set
            {
                // The setter does not refilter; searching happens through SearchCommand with its
                // own text, and later passes reuse FilterText.
                SetProperty(ref _filterText, value);
            }
        }

        public Booking SelectedBooking
        {
            get
            {
                return _selectedBooking;
            }

            set
            {
                // Clears the flag on the previous booking, then stores null if the same booking is
                // passed again, or the new booking otherwise. Example: select A, then A again, and
                // nothing is selected; select A, then B, and A is unmarked while B is marked.
                if (_selectedBooking != null)
                {
                    _selectedBooking.IsSelected = false;
                }

                SetProperty(ref _selectedBooking, value == _selectedBooking ? null : value);

                if(_selectedBooking != null)
                {
                    _selectedBooking.IsSelected = true;
                }
                
                ContinueCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True when FilteredBookings is null or has no items.
        /// </summary>
        public bool IsCollectionEmpty => !(FilteredBookings?.Any() ?? false);

        public ObservableCollection<Filter> FiltersApplied
        {
            get
            {
                return _filtersApplied;
            }

            set
            {
                SetProperty(ref _filtersApplied, value);
            }
        }

        /// <summary>
        /// Refreshes Continue after the base busy change finishes, because CanExecuteContinue reads
        /// IsBusy.
        /// </summary>
        protected override Task SetIsBusy(bool busy) => base.SetIsBusy(busy).ContinueWith(task => ContinueCommand?.ChangeCanExecute());

        /// <summary>
        /// Needs a booking that is still flagged as selected, whose status is not "InProgress", and
        /// no operation running.
        /// </summary>
        private bool CanExecuteContinue => (SelectedBooking != null)
                        && SelectedBooking.IsSelected
                        && SelectedBooking.CurrentBookingStatus != "InProgress"
                        && !IsBusy;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            if (navigationParameters.TryGetValue<NavigationItem>("navigationItem", out var navigationItem))
            {
                NavigationItem = navigationItem;
            }

            // Clears the selection and records the requested reload; a false value cancels a
            // reload that was still pending.
            if (navigationParameters.TryGetValue<bool>("reloadBookings", out var reloadBookings))
            {
                SelectedBooking = null;
                _reloadBookings = reloadBookings;
            }

            Context = await GetCachedContext(CategoryType.Centre);

            // Nothing loads without a location number. A centre that differs from the last one
            // forces a reload and empties Bookings at once, which through its setter also empties
            // FilteredBookings, so the previous centre's list is not shown while loading.
            if (Context?.LocationNumber != null && !string.IsNullOrEmpty(Context.LocationNumber))
            {
                if (Context.LocationNumber != _selectedCenter)
                {
                    _selectedCenter = Context.LocationNumber;
                    _reloadBookings = true;
                    Bookings = new ObservableCollection<Booking>();
                }

                if (_reloadBookings)
                {
                    // Reset before awaiting, so a later navigation does not repeat the same
                    // reload.
                    _reloadBookings = false;
                    await LoadBookings().ConfigureAwait(false);
                }
            }
        }

        public async Task ExecuteRemoveFilterCommand(Filter filter)
        {
            // The dialog view model holds the filter list, so the filter is removed there, and the
            // next pass rebuilds FiltersApplied and the list.
            _meetingRoomFilterDialogViewModel.RemoveFilter(filter);
            await SortAndFilterBookings(FilterText).ConfigureAwait(false);
        }

        public async Task SortAndFilterBookings(string filterText)
        {
            // Refreshed on every pass, even with no bookings, so the displayed filter chips always
            // match the dialog.
            FiltersApplied = _meetingRoomFilterDialogViewModel.GetFilters()?.ToObservableCollection();

            if (Bookings == null || !Bookings.Any())
            {
                FilteredBookings = new ObservableCollection<Booking>();
            }
            else
            {
                // A booking is kept when it matches the search text, or the text is empty, and
                // starts no earlier than the dialog's start time. Example: with text "acme" and
                // start 09:00, a booking titled "ACME Board" at 10:00 is kept and one at 08:30 is
                // dropped.
                var results = Bookings.Where(mr =>
                {
                    var matchFilters = true;
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        matchFilters = MatchFilter(mr, filterText);
                    }

                    matchFilters = matchFilters && (mr.StartTime >= _meetingRoomFilterDialogViewModel.StartTime.Value);

                    return matchFilters;
                }).ToList();

                // Sorts in place with the chosen rule, falling back to the rule marked IsDefault;
                // when none is chosen, at least one rule must be marked default, because First
                // needs a match.
                results.Sort(_meetingRoomFilterDialogViewModel.SelectedSortingRule?.Rule
                    ?? _meetingRoomFilterDialogViewModel.SortingRules.First(x => x.IsDefault).Rule);

                FilteredBookings = results.ToObservableCollection();
            }
        }

        private async Task LoadBookings()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // Product types are fetched only while none are cached, so later reloads reuse
                // them.
                if (_productTypes == null || !_productTypes.Any())
                {
                    await LoadProductTypes().ConfigureAwait(true);
                }

                if(_productTypes !=  null)
                {
                    // One request per product type runs concurrently; the BlockingCollection lets
                    // these tasks add bookings from any thread without extra locking.
                    List<Task> tasks = new List<Task>();
                    var collection = new BlockingCollection<Booking>();
                    
                    foreach (var productType in _productTypes)
                    {
                        tasks.Add(CreateLoadBookingsTask(Context.LocationNumber, productType, collection));
                    }

                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    // Called only after every task has finished, marking the collection closed
                    // before its items are turned into the new bookings list.
                    collection.CompleteAdding();

                    var bookings = collection.ToObservableCollection();
                    // Hosts are attached before Bookings is assigned, so the setter's filtering
                    // pass and the view see complete bookings.
                    await ResolveBookingHosts(bookings).ConfigureAwait(false);
                    Bookings = bookings;
                }
            }
            catch (Exception exception)
            {
                // A loading failure is only recorded in telemetry; Bookings keeps its previous
                // value and finally clears the busy state.
                Telemetry.TrackError(exception);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task LoadProductTypes()
        {
            var productTypes = await ManagerService.GetProductTypes().ConfigureAwait(false);
            
            // Keeps only types whose Options say IsLongTerm is false; types with null Options drop
            // out too, since null == false is false.
            ProductTypes = productTypes?.Where(p => p.Options?.IsLongTerm == false);
        }

        private async Task CreateLoadBookingsTask(string locationNumber, ProductTypeStaticReference productType, BlockingCollection<Booking> collection)
        {
            // Each product type has its own request; an empty or null result adds nothing.
            var bookingsDto = await ManagerService.GetExtendedShortStayBookings(locationNumber, productType).ConfigureAwait(false);
            if (bookingsDto?.Any() == true)
            {
                foreach (var bookingDto in bookingsDto)
                {
                    collection.Add(Booking.FromDto(bookingDto));
                }
            }
        }

        private async Task ResolveBookingHosts(IEnumerable<Booking> bookings)
        {
            // Builds one search for all bookings: each booking contributes its host Titan id, or
            // its own contact Titan id when it has no host, with duplicates removed.
            var searchParams = new CustomerSearchParams
            {
                Filter = new MultipleContactsByTitanIdRule(bookings
                    .Select(a => string.IsNullOrEmpty(a.TitanHostContactId) ? a.TitanContactId : a.TitanHostContactId)
                    .Distinct().ToArray()),
            };

            var hostContacts = await ManagerService.SearchCustomers(null, searchParams).ConfigureAwait(false);

            if (hostContacts != null && hostContacts.Any())
            {
                foreach (var hostContact in hostContacts)
                {
                    var contact = hostContact as ContactSearchResult;

                    // Results are matched to bookings by ContactId or HostContactId, not by the
                    // Titan ids used in the search; a booking without a host gets its own contact
                    // as host.
                    var hostContactBookings = bookings.Where(a => string.IsNullOrEmpty(a.HostContactId)
                                                                  ? a.ContactId == contact?.ContactId
                                                                  : a.HostContactId == contact?.ContactId);

                    foreach (var booking in hostContactBookings)
                    {
                        booking.HostContact = contact;
                    }
                }
            }

        }

        private async Task ExecuteContinueCommandAsync()
        {
            // Ignores the command while another operation is running.
            if (IsBusy)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // A provisional booking cannot continue: a message asks to confirm it first, and
                // the early return still passes through finally to clear the busy state.
                if (SelectedBooking.IsProvisional)
                {
                    await DialogService.DisplayMessage(
                            Translator.Translate("ErrorLabel"),
                            Translator.Translate("ConfirmBookingMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                    return;
                }

                var booking = await ResolveBooking(SelectedBooking).ConfigureAwait(false);

                if (booking != null)
                {
                    var parameters = new NavigationParameters
                    {
                        { "selectedBooking", booking },
                    };

                    await NavigationService.NavigateAsync<BookingDetailsViewModel>(parameters).ConfigureAwait(false);
                }

                await SetIsBusy(false).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Telemetry.TrackError(exception);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task<Booking> ResolveBooking(Booking sourceBooking)
        {
            if (sourceBooking == null)
            {
                return null;
            }

            // Uses the freshly fetched booking, or the list item when FromDto yields null; either
            // way, host, room name and a title taken from the company name come from the list
            // item.
            var booking = Booking.FromDto(await ManagerService.GetBooking(SelectedBooking.Id).ConfigureAwait(false)) ?? sourceBooking;

            if (booking != null)
            {
                booking.HostContact = sourceBooking.HostContact;
                booking.RoomName = sourceBooking.RoomName;
                booking.Title = sourceBooking.CompanyName;

                // The three lookups run concurrently, and each helper returns null on error, so
                // WhenAll does not fail and missing data just leaves fields unset.
                var getCurrencyTask = GetCurrency(booking.CurrencyCode);
                var getContactTask = GetContact(booking.TitanContactId);
                var getInventoryTask = GetInventory(booking.InventoryId);

                await Task.WhenAll(getCurrencyTask, getContactTask, getInventoryTask).ConfigureAwait(false);

                var currency = getCurrencyTask.Result;

                if (currency != null)
                {
                    booking.CurrencySimbol = currency.Symbol;
                    booking.Currency = currency;
                }

                // Price digits come from the selected centre, defaulting to 2 when no centre or
                // value is available.
                booking.NumberOfDigits = SelectedCentreLocation?.PriceFormating ?? 2;

                var contact = getContactTask.Result;

                if (contact != null)
                {
                    booking.ContactId = contact.Id;
                    booking.ContactName = contact.FullName;
                }

                var inventory = getInventoryTask.Result;
                booking.Inventory = inventory;
            }

            return booking;
        }

        private async Task<Currency> GetCurrency(string currencyCode)
        {
            try
            {
                // Any exception is turned into null, so one failed lookup cannot abort
                // ResolveBooking.
                var currency = await ManagerService.GetCurrencyById(currencyCode).ConfigureAwait(false);

                return currency;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<Contact> GetContact(string id)
        {
            try
            {
                // Same pattern as GetCurrency: an error yields null and the contact fields keep
                // their values.
                var contact = await ManagerService.GetContactByTitanId(id).ConfigureAwait(false);

                return contact;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task<InventoryDto> GetInventory(int id)
        {
            try
            {
                // Same pattern as GetCurrency: an error yields a null Inventory on the booking.
                var inventory = await ManagerService.GetInventory(id).ConfigureAwait(false);

                return inventory;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private async Task ExecuteSearchCommand(string text)
        {
            await SortAndFilterBookings(text).ConfigureAwait(false);
        }

        private async Task ExecuteOpenFilterCommand()
        {
            // Passes the shared dialog view model, so the dialog shows the filters and sorting
            // chosen earlier.
            NavigationService.TryDisplayDialogWithContent<MeetingRoomFilterDialogViewModel>("thl-filter-fill", Translator.Translate("Filter"), this._meetingRoomFilterDialogViewModel);
        }

        private async Task ExecuteApplyCommand()
        {
            // Closes the dialog first, then refilters with the current FilterText and the dialog's
            // new settings.
            await NavigationService.PopDialog().ConfigureAwait(false);
            await SortAndFilterBookings(FilterText).ConfigureAwait(false);
        }

        private async Task ExecuteAddCommandAsync()
        {
            // Add shows only a translated coming-soon toast.
            await this.ToastService.Toast("Toast", Translator.Translate("ComingSoonMessage")).ConfigureAwait(false);
        }

        private bool MatchFilter(Booking booking, string text)
        {
            // Case-insensitive substring match over title, description and booking reference using
            // invariant lowercasing; null fields are skipped. Example: "ab12" matches reference
            // "AB1234".
            var lowerText = text?.ToLowerInvariant();

            return (booking.Title != null && booking.Title.ToLowerInvariant().Contains(lowerText))
                   || (booking.Description != null && booking.Description.ToLowerInvariant().Contains(lowerText))
                   || (booking.BookingReference != null && booking.BookingReference.ToLowerInvariant().Contains(lowerText));
        }
    }
}
