/*
 * Shows a customer account's upcoming billing as recurring and one-off sale items, each grouped by
 * category, and lets the user add, edit, delete or fully cancel them. OnNavigatedToAsync resolves
 * the customer context and calls LoadData, which fetches, filters, splits and groups the sales.
 * The grouped lists feed counts, totals and empty flags, and SelectedType switches between the two
 * lists. Selecting an item enables edit and delete, which pass through confirmation dialogs built
 * in the constructor. SetIsBusy gates those commands, and a shared cancellation token source
 * limits slow remote calls to a configured timeout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.ViewModels.Billing
{
    /// <summary>
    ///     Upcoming ViewModel.
    /// </summary>
    public class UpcommingBillViewModel : BaseViewModel
    {
        /// <summary>
        /// Booking statuses that keep a booked sale visible in LoadData; a sale whose booking has
        /// any other status is dropped.
        /// </summary>
        private readonly BookingStatus[] _statuses = { BookingStatus.Upcoming, BookingStatus.Current };
        /// <summary>
        /// Dialog model whose EarlyTerminationCommand is wired in the constructor to navigate to
        /// the termination reason page.
        /// </summary>
        public readonly EditBillingItemDialogViewModel _editBillingItemDialogViewModel;
        /// <summary>
        /// Confirmation dialog used by ExecuteDeleteCommand when the selected sale has a booking;
        /// its submit runs ExecuteFullCancellationAsync.
        /// </summary>
        public readonly ConfirmationDialogWithDescriptionViewModel _fullCancellationDialog;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Holds the business-rules metadata that ExecuteEditCommand builds; it is cleared when
        /// this view model is constructed.
        /// </summary>
        private readonly IBilingMetadataService _bilingMetadataService;
        private readonly IFormatSource _dateTimeFormatSource;
        /// <summary>
        /// Shared by the delete and full-cancellation flows; each flow replaces it with a new
        /// source that cancels itself after PollingTimeout seconds.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Backing field of SelectedServiceItem; LoadData resets it directly, which skips the
        /// setter's IsSelected and CanExecute updates.
        /// </summary>
        private SaleItem _selectedService;
        /// <summary>
        /// Starts as an empty collection rather than null, so the counts and totals evaluate to 0
        /// and an empty string before the first load.
        /// </summary>
        private ObservableCollection<SaleItemCategory> _groupedNonRecurringServices = new ObservableCollection<SaleItemCategory>();
        private ObservableCollection<SaleItemCategory> _groupedRecurringServices = new ObservableCollection<SaleItemCategory>();
        /// <summary>
        /// Filled by LoadData once sales exist; SetBooking uses it to spot short-term product types
        /// and ExecuteEditCommand passes it to the metadata builder.
        /// </summary>
        private IEnumerable<ProductTypeStaticReference> _productTypes;
        /// <summary>
        /// Bookings loaded by LoadData; CreateDeleteMessage searches them again to name the booking
        /// in the delete message.
        /// </summary>
        private IEnumerable<BookingDto> _bookings;
        private Currency _currency;
        /// <summary>
        /// Number of decimal digits used when formatting prices; OnNavigatedToAsync defaults it to
        /// 2 when no centre location is selected.
        /// </summary>
        private int _priceFormating;
        /// <summary>
        /// Picks which list the view shows: 0 is non-recurring, 1 is recurring, and any other value
        /// shows nothing.
        /// </summary>
        private int _selectedType;
        /// <summary>
        /// Set from the navigation parameters; when true, LoadData loads only sales without a
        /// booking, and ExecuteAddCommand passes the flag on.
        /// </summary>
        private bool _isBusinessLoungeVisit;
        /// <summary>
        /// Set from the navigation parameters; when it has an Id, LoadData loads only the sales
        /// tied to that booking.
        /// </summary>
        private Booking _shortStayBooking;
        private bool _isRefreshing;
        /// <summary>
        /// Plain delete confirmation, used when the selected sale has no booking; its submit runs
        /// ExecuteSubmitDeleteCommandAsync.
        /// </summary>
        private readonly ConfirmationDialogWithDescriptionViewModel _confirmationDialog;
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="navigationStore"></param>
        /// <param name="managerService"></param>
        /// <param name="toastMessageHelper"></param>
        /// <param name="bilingMetadataService"></param>
        /// <param name="configuration"></param>
        /// <param name="dialogService">The dialog service</param>
        /// <param name="formatProviderFactory"></param>
        /// <param name="translator"></param>
        /// <param name="telemetryService">Injected telemetry service</param>
        public UpcommingBillViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IBilingMetadataService bilingMetadataService,
            IConfiguration configuration,
            IDialogService dialogService,
            IFormatSourceFactory formatProviderFactory,
            ITranslator translator,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            // The title comes from the translator, so it follows the current language.
            Title = Translator.Translate(nameof(TranslationConstants.UpcomingBilling));
            Category = CategoryType.Services;
            _bilingMetadataService = bilingMetadataService;
            _configuration = configuration;
            _dateTimeFormatSource = formatProviderFactory.GetFormatSource<DateTime>();
            // Starts with empty billing metadata; ExecuteEditCommand fills it again before it
            // navigates to an edit page.
            bilingMetadataService.ClearMetadata();
            // Shows an info message only for BookingAction values 1 and 2; any other value does
            // nothing.
            ShowBookingActionMessageCommand = new Command<SaleItem>(ExecuteShowBookingActionMessageCommand);

            // Goes through the SelectedServiceItem setter, so tapping the selected item again
            // clears the selection.
            ItemSelectedCommand = new Command<SaleItem>(item => SelectedServiceItem = item);
            // The synchronous Command starts the async method and does not wait for it to finish.
            AddCommand = new Command(() => ExecuteAddCommand().ConfigureAwait(false));
            // CanExecuteEdit depends on the selection and on IsBusy, so both the selection setter
            // and SetIsBusy call ChangeCanExecute.
            EditCommand = new AsyncCommand(ExecuteEditCommand, () => CanExecuteEdit);
            DeleteCommand = new Command(() => ExecuteDeleteCommand().ConfigureAwait(false), () => CanExecuteDelete);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand);
            // Submitting this dialog deletes the selected sale.
            _confirmationDialog =
                new ConfirmationDialogWithDescriptionViewModel(navigationService, TelemetryEventId.UpcomingBillingDeleteItemPopupShown)
                {
                    SubmitCommand = new AsyncCommand(async () => await ExecuteSubmitDeleteCommandAsync().ConfigureAwait(false))
                };
            // Early termination from the edit dialog opens the reason page with a new, empty
            // TerminationContext.
            _editBillingItemDialogViewModel = new EditBillingItemDialogViewModel(navigationService)
            {
                EarlyTerminationCommand = new AsyncCommand(ExecuteEarlyTerminationAsync)
            };
            // Submitting this dialog starts the full cancellation of the selected sale's booking.
            _fullCancellationDialog =
                new ConfirmationDialogWithDescriptionViewModel(navigationService, TelemetryEventId.UpcomingBillingDeleteFullCancellationPopupShown)
                {
                    SubmitCommand = new AsyncCommand(async () => await ExecuteFullCancellationAsync().ConfigureAwait(false))
                };
        }

        /// <summary>
        ///     Item selected command
        /// </summary>
        public Command<SaleItem> ItemSelectedCommand { get; private set; }

        /// <summary>
        ///     Add command
        /// </summary>
        public Command AddCommand { get; private set; }

        /// <summary>
        ///     Edit command
        /// </summary>
        public AsyncCommand EditCommand { get; private set; }

        /// <summary>
        ///     Delete command
        /// </summary>
        public Command DeleteCommand { get; private set; }

        /// <summary>
        ///     Refresh command
        /// </summary>
        public AsyncCommand RefreshCommand { get; private set; }

        /// <summary>
        ///     Show booking action message command
        /// </summary>
        public Command ShowBookingActionMessageCommand { get; private set; }

        /// <summary>
        /// Track opening and closing of this view
        /// </summary>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.UpcomingBilling;

        /// <summary>
        /// Telemetry root, shared with other views in billing section
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BillingSupport;

        /// <summary>
        /// Currently selected type - Non-Recurring or Recurring
        /// </summary>
        public int SelectedType
        {
            get => _selectedType;
            set
            {
                // The dependent values are raised only when SetProperty reports a real change of
                // the selected type.
                if (SetProperty(ref _selectedType, value))
                {
                    // TotalAmount and IsSelectedTypeEmpty are computed from SelectedType, so the
                    // view must be told to read them again.
                    OnPropertyChanged(nameof(TotalAmount));
                    OnPropertyChanged(nameof(IsSelectedTypeEmpty));
                }
            }
        }

        /// <summary>
        /// Returns true when Customer and Account have been selected
        /// </summary>
        public bool HasCustomerContext => Context != null;

        /// <summary>
        ///     Gets or sets selected service.
        /// </summary>
        public SaleItem SelectedServiceItem
        {
            get => _selectedService;
            set
            {
                if (_selectedService != null)
                {
                    _selectedService.IsSelected = false;
                }

                // Setting the item that is already selected stores null, so tapping it twice
                // toggles it off. For example, selecting A, then A again, leaves nothing selected,
                // and A.IsSelected is false after the first check above.
                SetProperty(ref _selectedService, value == _selectedService ? null : value);

                // Only the newly stored item is flagged; the previous item was unflagged before
                // the assignment.
                if (_selectedService != null)
                {
                    _selectedService.IsSelected = true;
                }

                // Delete and edit availability depend on the selected item's flags, so both
                // commands are re-evaluated after every selection change.
                DeleteCommand?.ChangeCanExecute();
                EditCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        ///     Gets or sets grouped non-recurring services.
        /// </summary>
        public ObservableCollection<SaleItemCategory> GroupedNonRecurringServices
        {
            // Replacing the collection raises its dependent values. Adding to the existing
            // collection does not, because only the setter raises them.
            get => _groupedNonRecurringServices;
            set
            {
                if (SetProperty(ref _groupedNonRecurringServices, value))
                {
                    // NonRecurringCount sums the item counts of all categories. For example,
                    // categories of 2 and 3 items give 5, and IsNonRecurringCollectionEmpty is
                    // then false.
                    OnPropertyChanged(nameof(NonRecurringCount));
                    OnPropertyChanged(nameof(IsNonRecurringCollectionEmpty));
                    OnPropertyChanged(nameof(TotalNonRecurringAmount));
                }
            }
        }

        /// <summary>
        ///     Gets count of the grouped non-recurring services planned
        /// </summary>
        public int NonRecurringCount => GroupedNonRecurringServices?.Sum(x => x.Count) ?? 0;

        /// <summary>
        ///     Returns true when GroupedNonRecurringServices is null or empty
        /// </summary>
        public bool IsNonRecurringCollectionEmpty => NonRecurringCount <= 0;

        /// <summary>
        /// Formatted total amount for the collection of grouped non-recurring services
        /// </summary>
        public string TotalNonRecurringAmount
        {
            get
            {
                // A null collection and a collection whose totals add up to zero both give zero
                // here.
                var result = GroupedNonRecurringServices?.Sum(x => x.TotalAmount) ?? decimal.Zero;
                // A zero total gives an empty string, not a formatted zero, so the view shows no
                // amount. For example, 120.5 with 2 digits is formatted by the currency, and 0
                // gives "".
                return result != decimal.Zero ? _currency.FormatValue(result, _priceFormating) : string.Empty;
            }
        }

        /// <summary>
        ///     Gets or sets grouped recurring services.
        /// </summary>
        public ObservableCollection<SaleItemCategory> GroupedRecurringServices
        {
            // Same pattern as the non-recurring setter: the count, the empty flag and the total
            // are raised only when a new collection is assigned.
            get => _groupedRecurringServices;
            set
            {
                if (SetProperty(ref _groupedRecurringServices, value))
                {
                    OnPropertyChanged(nameof(RecurringCount));
                    OnPropertyChanged(nameof(IsRecurringCollectionEmpty));
                    OnPropertyChanged(nameof(TotalRecurringAmount));
                }
            }
        }

        /// <summary>
        ///     Gets count of the grouped recurring services planned
        /// </summary>
        public int RecurringCount => GroupedRecurringServices?.Sum(x => x.Count) ?? 0;

        /// <summary>
        ///     Returns true when GroupedRecurringServices is null or empty
        /// </summary>
        public bool IsRecurringCollectionEmpty => RecurringCount <= 0;

        /// <summary>
        ///     Formatted total amount for the collection of grouped recurring services
        /// </summary>
        public string TotalRecurringAmount
        {
            get
            {
                // Adds up each category's TotalAmount. A null collection gives zero.
                var result = GroupedRecurringServices?.Sum(x => x.TotalAmount) ?? decimal.Zero;

                // As with the non-recurring total, zero gives an empty string.
                return result != decimal.Zero ? _currency.FormatValue(result, _priceFormating) : string.Empty;
            }
        }

        /// <summary>
        /// Gets flag indicating the collection of records based
        /// on selected type is empty.
        /// </summary>
        public bool IsSelectedTypeEmpty
        {
            get
            {
                // The mapping must match the tab order in the view: index 0 reads the
                // non-recurring list and index 1 the recurring list.
                switch (SelectedType)
                {
                    case 0: // Non-recurring
                        return IsNonRecurringCollectionEmpty;
                    case 1: // Recurring
                        return IsRecurringCollectionEmpty;
                    default:
                        // Any other index counts as empty, so the view shows its empty state.
                        return true;
                }
            }
        }

        /// <summary>
        /// Formatted total amount for the selected type
        /// </summary>
        public string TotalAmount
        {
            get
            {
                switch (SelectedType)
                {
                    case 0: // Non-recurring
                        return TotalNonRecurringAmount;
                    case 1: // Recurring
                        return TotalRecurringAmount;
                    default:
                        // Any other index shows no total.
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// True when loading data from the server
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Set while LoadData runs and cleared in its finally block.
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Method can execute delete command
        /// </summary>
        private bool CanExecuteDelete => SelectedServiceItem is { IsSelected: true, CanDelete: true } && !IsBusy;

        /// <summary>
        /// Method can execute edit command
        /// </summary>
        private bool CanExecuteEdit => SelectedServiceItem is { IsSelected: true, CanEdit: true } && !IsBusy;

        /// <summary>
        /// Gets polling timeout in seconds reading the value from config file.
        /// </summary>
        private int PollingTimeout
        {
            get
            {
                // Reads the timeout text from configuration on every access.
                var timeoutValue = _configuration.GetString("jobStatusPollingTimeout");
                // Text that does not parse as an integer, or a missing value, falls back to 60
                // seconds. For example, "30" gives 30 and "abc" gives 60.
                return int.TryParse(timeoutValue, out var timeout) ? timeout : 60;
            }
        }

        /// <summary>
        /// Holds the LoadData task started by OnNavigatedToAsync, so internal code can await the
        /// first load.
        /// </summary>
        internal Task Initialized { get; set; }

        /// <summary>
        /// Calls when user accepts delete confirmation
        /// </summary>
        public async Task ExecuteSubmitDeleteCommandAsync()
        {
            try
            {
                // Without a selection there is no sale to delete, so the method ends before it
                // creates a token or sets the busy state.
                if (SelectedServiceItem == null)
                {
                    return;
                }

                // Cancels and disposes any earlier token source before a new one replaces it.
                TryCancelOperation();
                _cancellationTokenSource = new CancellationTokenSource();
                // The timeout applies to DeleteSale. When it expires, the call ends with
                // TaskCanceledException, which the first catch turns into a timeout message.
                _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
                await SetIsBusy(true).ConfigureAwait(false);
                // The dialog is popped on the main thread because this code runs after
                // ConfigureAwait(false).
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.PopDialog();
                });

                // The sale Id must be numeric. int.Parse throws on other text, and the general
                // catch then shows the delete error.
                var isDeleted = await ManagerService.DeleteSale(int.Parse(SelectedServiceItem.Id), _cancellationTokenSource.Token)
                    .ConfigureAwait(false);

                // A false result means the server did not delete the sale. The user sees an error,
                // telemetry records it, and the view stays open.
                if (!isDeleted)
                {
                    var errorMessage = string.Format(Translator.Translate(nameof(TranslationConstants.DeleteBillingItemErrorMessage)), SelectedServiceItem.Title);
                    await DialogService.DisplayMessage(
                        Translator.Translate(nameof(TranslationConstants.ErrorLabel)),
                        errorMessage,
                        Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);
                    Telemetry.TrackError(new Exception(errorMessage));
                    return;
                }
                
                // The delete action is tracked only after the server confirms the delete.
                TelemetryService.TrackActionEvent(new DeleteUpcomingBillingTelemetryAction(SelectedServiceItem?.ServiceId, SelectedServiceItem?.Title));
                
                await DialogService.DisplayMessage(
                    Translator.Translate(nameof(TranslationConstants.Success)),
                        string.Format(Translator.Translate(nameof(TranslationConstants.DeleteBillingItemSuccessMessage)), SelectedServiceItem.Title),
                    Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);

                // After the success message the user leaves this page. The lists are not reloaded
                // here.
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message appears only if this view model is still current, so it does
                // not pop up over another page; the error is tracked in telemetry either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate(nameof(TranslationConstants.Timeout)),
                        $"{string.Format(Translator.Translate(nameof(TranslationConstants.DeleteBillingItemTimeoutMessage)), SelectedServiceItem.Title)}",
                        Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);
                }

                Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate(nameof(TranslationConstants.ErrorLabel)),
                    $"{string.Format(Translator.Translate(nameof(TranslationConstants.DeleteBillingItemErrorMessage)), SelectedServiceItem.Title)}",
                    Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);

                Telemetry.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including the early return without a selection, so the busy
                // state is always cleared and the commands are re-evaluated.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Set data for navigation to this page.
        /// </summary>
        /// <param name="navigationParameters"></param>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Fetches the cached customer context before comparing it with the current Context.
            var context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            //cleanup list data when user switches between accounts
            if (Context?.SelectedAccount != null && context?.SelectedAccount != null && Context.SelectedAccount.Id != context.SelectedAccount.Id)
            {
                // When the selected account changes, the old lists are cleared at once, so the
                // previous account's sales are not shown while the new data loads.
                GroupedRecurringServices = new ObservableCollection<SaleItemCategory>();
                GroupedNonRecurringServices = new ObservableCollection<SaleItemCategory>();
                OnPropertyChanged(nameof(TotalAmount));
                OnPropertyChanged(nameof(IsSelectedTypeEmpty));
            }

            // Each flag is overwritten only when the parameter is present; otherwise the value
            // from an earlier navigation is kept.
            if (navigationParameters.TryGetValue(NavParam.businessLoungeVisit.ToString(), out bool isBusinessLoungeVisit))
            {
                _isBusinessLoungeVisit = isBusinessLoungeVisit;
            }

            if (navigationParameters.TryGetValue(NavParam.shortStayBooking.ToString(), out Booking shortStayBooking))
            {
                _shortStayBooking = shortStayBooking;
            }

            // Resets WasBusy before the new context is applied.
            WasBusy = false;
            Context = context;
            // Without a selected account there is nothing to load, so the user is sent to the
            // customer picker instead.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
                return;
            }

            _currency = SelectedCentreLocation?.Currency;
            // Currency and digit count are captured once per navigation; every item, category and
            // total formatted later uses them.
            _priceFormating = SelectedCentreLocation?.PriceFormating ?? 2;
            // The task is stored before it is awaited, so other internal code can await the same
            // load.
            Initialized = LoadData();
            await Initialized.ConfigureAwait(false);
        }

        /// <summary>
        /// Beging/End busy
        /// </summary>
        /// <param name="busy"></param>
        protected override Task SetIsBusy(bool busy)
        {
            // The commands are re-evaluated after the base busy change completes, because
            // CanExecuteEdit and CanExecuteDelete read IsBusy.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                EditCommand?.ChangeCanExecute();
                DeleteCommand?.ChangeCanExecute();
            });
        }

        /// <summary>
        /// Get accounts and json data from API
        /// </summary>
        private async Task LoadData()
        {
            // A load requested while another operation is busy is ignored, so two loads never fill
            // the lists at the same time.
            if (IsBusy)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                IsRefreshing = true;
                // Clears the selection field directly. The new item objects built below start
                // unselected.
                _selectedService = null;
                IEnumerable<SaleItemDto> serviceSales;

                // Business lounge mode wins over short stay mode; only when neither applies are
                // all of the account's service sales requested.
                if (_isBusinessLoungeVisit)
                {
                    serviceSales = await GetBusinessLoungeServiceSales(SelectedCentreLocation?.LocationNumber, Context?.SelectedAccount?.Id, _isBusinessLoungeVisit).ConfigureAwait(false);
                }
                else if (!string.IsNullOrEmpty(_shortStayBooking?.Id))
                {
                    serviceSales = await GetShortStayBookingsServiceSales(SelectedCentreLocation?.LocationNumber, Context?.SelectedAccount?.Id, _shortStayBooking?.Id).ConfigureAwait(false);
                }
                else
                {
                    serviceSales = await ManagerService.GetServiceSales(SelectedCentreLocation?.LocationNumber, Context?.SelectedAccount?.Id, false).ConfigureAwait(false);
                }

                // When there are no sales, the groups are replaced with empty collections and the
                // method returns early, and the finally block still clears the busy state.
                if (serviceSales == null || !serviceSales.Any())
                {
                    GroupedRecurringServices = new ObservableCollection<SaleItemCategory>();
                    GroupedNonRecurringServices = new ObservableCollection<SaleItemCategory>();
                    return;
                }

                // Product types are loaded only when there are sales; SetBooking and the edit flow
                // read them later.
                _productTypes = await ManagerService.GetProductTypes().ConfigureAwait(false);

                // The three catalogue and booking requests start together and are awaited as a
                // group, so reading .Result afterwards does not block.
                var getServicesTask = ManagerService.GetCatalogueServices(SelectedCentreLocation?.LocationNumber);
                var getCategoriesTask = ManagerService.GetCatalogueCategories(SelectedCentreLocation?.LocationNumber);
                // Unlike the other calls, this one dereferences the location, the contact and the
                // account without null checks. A null here throws, and the catch only records it
                // in telemetry.
                var getBookingsTask = ManagerService.SearchCustomerBookings(SelectedCentreLocation!.LocationNumber, Context!.AssociatedContact!.Id, Context.SelectedAccount!.Id);

                await Task.WhenAll(getServicesTask, getCategoriesTask, getBookingsTask).ConfigureAwait(false);

                var services = getServicesTask.Result;
                var categories = getCategoriesTask.Result;
                _bookings = getBookingsTask.Result;

                var recurringServices = new List<SaleItem>();
                var nonRecurringServices = new List<SaleItem>();
                foreach (var serviceSaleItem in serviceSales)
                {
                    // A sale is matched to its booking by comparing the booking's InventorySaleId
                    // with the sale's BookingId as a string.
                    var booking = Booking.FromDto(_bookings.FirstOrDefault(x => x.InventorySaleId == serviceSaleItem.BookingId.ToString()));
                    // A sale is kept when it has no booking (BookingId 0 or less), or when its
                    // booking exists, is Upcoming or Current, and ends today or later. For
                    // example, a booked sale whose booking ended yesterday is skipped.
                    if (serviceSaleItem.BookingId
                        <= 0 || // Show all the bookings which not terminated or completed
                        (
                            booking != null &&
                            _statuses.Contains(booking.BookingStatus) && booking.EndDate >= DateTime.Today))
                    {
                        var serviceSale = SaleItem.FromDto(serviceSaleItem, _dateTimeFormatSource);

                        // Due to the filtration of forward charges there is no need to create the deep copy as the filtration itself is responsible for this.
                        serviceSale.ForwardCharges = FilterForwardCharges(serviceSale.ForwardCharges, _priceFormating);

                        // Fills a missing category title from the catalogue: the service found by
                        // ServiceId gives a CategoryId, and a non-numeric one becomes 0. The title
                        // is then the name of the category with that id, or null if none matches.
                        if (string.IsNullOrWhiteSpace(serviceSale.CategoryTitle) && categories != null && services != null)
                        {
                            var service = services.FirstOrDefault(x => x.Id == serviceSale.ServiceId);
                            if (service != null)
                            {
                                serviceSale.CategoryId = int.TryParse(service.CategoryId, out var categoryId) ? categoryId : 0;
                                serviceSale.CategoryTitle = categories.FirstOrDefault(category => category.Id == serviceSale.CategoryId)?.Name;
                            }
                        }

                        // Each item gets the location's currency and digit count, so its own
                        // amounts format the same way as the totals.
                        serviceSale.Currency = _currency;
                        serviceSale.NumberOfDigits = _priceFormating;
                        
                        // Only inventory fee items are linked to their booking, which may change
                        // their title, booking action and edit permission.
                        if (serviceSale.IsInventoryFee)
                        {
                            SetBooking(serviceSale, booking);
                        }

                        // A sale with forward charges is placed by its charges, not by its
                        // IsRecurring flag. Mixed charges give two clones: one in the one-off list
                        // with only the one-off charges, and one in the recurring list with only
                        // the recurring charges.
                        if (serviceSale.ForwardCharges?.Any() == true)
                        {
                            var oneOffForwardCharges = serviceSale.ForwardCharges.Where(x => !x.IsRecurring).ToList();
                            var recurringForwardCharges = serviceSale.ForwardCharges.Where(x => x.IsRecurring).ToList();

                            if (oneOffForwardCharges.Any())
                            {
                                var oneOffServiceSale = (SaleItem)serviceSale.Clone();
                                oneOffServiceSale.ForwardCharges = oneOffForwardCharges;
                                nonRecurringServices.Add(oneOffServiceSale);
                            }

                            if (recurringForwardCharges.Any())
                            {
                                var recurringServiceSale = (SaleItem)serviceSale.Clone();
                                recurringServiceSale.ForwardCharges = recurringForwardCharges;
                                recurringServices.Add(recurringServiceSale);
                            }
                        }
                        else
                        {
                            // A sale without remaining forward charges goes to exactly one list,
                            // chosen by its own IsRecurring flag.
                            if (serviceSale.IsRecurring)
                            {
                                recurringServices.Add(serviceSale);
                            }
                            else
                            {
                                nonRecurringServices.Add(serviceSale);
                            }
                        }
                    }
                }

                // Assigning new collections through the setters raises the counts, empty flags and
                // totals for both lists.
                GroupedRecurringServices = GroupServices(recurringServices);
                GroupedNonRecurringServices = GroupServices(nonRecurringServices);
            }
            catch (Exception ex)
            {
                // A failed load is only recorded in telemetry. The lists keep whatever they held
                // before, and no message is shown.
                Telemetry.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including the early return for no sales, so busy and
                // refreshing are always cleared and the selected-type values are raised again.
                await SetIsBusy(false).ConfigureAwait(false);
                IsRefreshing = false;
                OnPropertyChanged(nameof(TotalAmount));
                OnPropertyChanged(nameof(IsSelectedTypeEmpty));
            }
        }

        /// <summary>
        /// Gets business lounge visit
        /// </summary>
        /// <returns></returns>
        private async Task<IEnumerable<SaleItemDto>> GetBusinessLoungeServiceSales(string locationNumber, string selectedAccountId, bool isReccuring)
        {
            // The fourth argument is the negation of the passed flag; LoadData passes true, so
            // false is sent.
            var loungeServiceSales = await ManagerService.GetServiceSales(locationNumber, selectedAccountId, false, !isReccuring).ConfigureAwait(false);

            // Keeps only sales with BookingId 0, so booked sales never show in business lounge
            // mode.
            return loungeServiceSales.Where(x => x.BookingId == 0);
        }

        /// <summary>
        /// Gets bookings for short stay
        /// </summary>
        /// <returns></returns>
        private async Task<IEnumerable<SaleItemDto>> GetShortStayBookingsServiceSales(string locationNumber, string selectedAccountId, string bookingId)
        {
            // Passes null for the fourth argument and the booking Id as the fifth.
            return await ManagerService.GetServiceSales(locationNumber, selectedAccountId, false, null, bookingId).ConfigureAwait(false);
        }

        /// <summary>
        /// Populates booking and handle booking status
        /// </summary>
        /// <param name="service"></param>
        /// <param name="booking"></param>
        private void SetBooking(SaleItem service, Booking booking)
        {
            // The booking is stored even when it is null, so the item's booking reference always
            // matches the lookup result.
            service.Booking = booking;
            if (booking != null)
            {
                // The title is rebuilt from the booking as "ProductTypeName -
                // InventoryDescription". For example, type "A" and description "B" give "A - B".
                service.Title = service.Booking.ProductTypeName + " - " + service.Booking.InventoryDescription;
                service.BookingAction = service.Booking.BookingAction;

                // Not allow to edit short term booking
                if (_productTypes != null && _productTypes
                                                 .Where(x => !x.Options.IsLongTerm)
                                                 .Any(x => x.Id == ((int)service.Booking.ProductType).ToString()))
                {
                    service.CanEdit = false;
                }
            }
        }

        /// <summary>
        /// Filter forward charges
        /// </summary>
        /// <param name="forwardCharges"></param>
        /// <param name="priceDigits"></param>
        private IEnumerable<ForwardCharge> FilterForwardCharges(IEnumerable<ForwardCharge> forwardCharges, int priceDigits)
        {
            // Charges are ordered by invoice date, so the early-termination stop below cuts off
            // everything invoiced after that charge.
            var result = forwardCharges?.OrderBy(x => x?.InvoiceDate);
            var filtered = new List<ForwardCharge>();
            if (result != null)
            {
                foreach (var f in result)
                {
                    // Zero-amount charges are dropped. Kept charges get the currency and digit
                    // count so they format like the totals.
                    if (f.TotalAmount != decimal.Zero)
                    {
                        f.Currency = _currency;
                        f.NumberOfDigits = priceDigits;
                        filtered.Add(f);
                    }

                    // The loop stops after an early-termination charge, which is itself kept if
                    // its amount is not zero. For example, charges for Jan 0, Feb 100, Mar as
                    // early termination 50 and Apr 100 give Feb and Mar.
                    if (f.InvoiceTypeId == (int)InvoiceType.EarlyTerminationCharge)
                    {
                        break;
                    }
                }
            }

            // A null input gives an empty list, not null.
            return filtered;
        }

        /// <summary>
        /// Groups services by ID
        /// </summary>
        /// <param name="services"></param>
        private ObservableCollection<SaleItemCategory> GroupServices(IEnumerable<SaleItem> services)
        {
            var categories = new List<SaleItemCategory>();
            // LINQ GroupBy keeps groups in the order their keys first appear. For example, items
            // in categories 3, 5, 3 give category 3 with two items, then category 5 with one.
            var itemGroups = services.GroupBy(a => a.CategoryId);

            foreach (var group in itemGroups)
            {
                // Each category takes its title and icon from its first item, so items of the same
                // category with other titles are listed under the first one.
                var categoryFirstItem = group.First();
                categories.Add(new SaleItemCategory()
                {
                    CategoryId = categoryFirstItem.CategoryId,
                    CategoryTitle = categoryFirstItem.CategoryTitle,
                    Icon = categoryFirstItem.Icon,
                    Currency = _currency,
                    NumberOfDigits = _priceFormating
                });
            }

            foreach (var category in categories)
            {
                // Finds the group again by its key; each key appears in exactly one group, so
                // SingleOrDefault finds one match.
                var itemsInCategory = itemGroups.SingleOrDefault(x => x.Key == category.CategoryId)
                                                ?.ToList();
                if (itemsInCategory == null)
                {
                    continue;
                }

                foreach (var item in itemsInCategory)
                {
                    category.Add(item);
                }
            }

            // Keeps only categories that received at least one item.
            return categories.Where(a => a.Count >= 1).ToObservableCollection();
        }

        /// <summary>
        /// Navigates to the early termination reason page
        /// </summary>
        private async Task ExecuteEarlyTerminationAsync()
        {
            var parameters = new NavigationParameters
            {
                { NavParam.terminationContext.ToString(), new TerminationContext() }
            };

            // Navigation and closing the prompt dialog run at the same time, and the method ends
            // when both have finished.
            var navigateTask = NavigationService.NavigateAsync<ReasonViewModel>(parameters);
            var closeDialogTask = NavigationService.ClosePromptDialog();
            await Task.WhenAll(navigateTask, closeDialogTask).ConfigureAwait(false);
        }

        /// <summary>
        ///     Execute Refresh command.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            // Pull-to-refresh reloads through LoadData, which ignores the request while the view
            // model is busy.
            await LoadData().ConfigureAwait(false);
        }

        /// <summary>
        /// Navigates to the SelectBillingItem for adding a new recurring/one-off sale
        /// </summary>
        private async Task ExecuteAddCommand()
        {
            // A blocked account cannot add sales; the user gets the blocked-account message
            // instead.
            if (Context.SelectedAccount.IsBlocked)
            {
                await ShowAccountIsBlockedMessage(SelectedCentreLocation).ConfigureAwait(false);
                return;
            }

            // The current mode flags and the category are passed on, so the selection page opens
            // in the same mode as this list.
            var navigationParameters = new NavigationParameters
            {
                { NavParam.businessLoungeVisit.ToString(), _isBusinessLoungeVisit },
                { NavParam.shortStayBooking.ToString(), _shortStayBooking },
                {NavParam.Category.ToString(), Category}
            };
            await NavigationService.NavigateAsync<SelectBillingItemViewModel>(navigationParameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Navigates to the correct page for editing the selected sale
        /// </summary>
        private async Task ExecuteEditCommand()
        {
            try
            {
                // Editing a blocked account's sale is refused before the busy state is set.
                if (Context.SelectedAccount.IsBlocked)
                {
                    await ShowAccountIsBlockedMessage(SelectedCentreLocation).ConfigureAwait(false);
                    return;
                }

                await SetIsBusy(true).ConfigureAwait(false);

                BusinessRulesMetadataDto businessRulesData = null;

                // Monthly parking is recognised by the booking's RoomType. It asks for business
                // rules that also include the parking product type and the inventory Id.
                if (SelectedServiceItem?.Booking?.RoomType == (int)ProductType.ParkingBayMonthly)
                {
                    businessRulesData = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        SelectedServiceItem?.ServiceId,
                        SelectedServiceItem?.Id,
                        inventorySaleId: SelectedServiceItem?.Booking?.InventorySaleId,
                        productTypeId: ((int)ProductType.ParkingBayMonthly).ToString(),
                        inventoryId: SelectedServiceItem?.Booking?.InventoryId.ToString())
                        .ConfigureAwait(false);
                }
                else if (SelectedServiceItem?.IsRecurring ?? false)
                {
                    // A recurring sale without a booking sends product type 0.
                    var productType = (int)(SelectedServiceItem?.Booking?.ProductType ?? 0);
                    businessRulesData = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        serviceId: SelectedServiceItem?.ServiceId,
                        serviceSaleId: SelectedServiceItem?.Id,
                        inventorySaleId: SelectedServiceItem?.Booking?.InventorySaleId,
                        productTypeId: productType.ToString())
                        .ConfigureAwait(false);
                }
                else
                {
                    businessRulesData = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        serviceId: SelectedServiceItem?.ServiceId,
                        serviceSaleId: SelectedServiceItem?.Id,
                        inventorySaleId: SelectedServiceItem?.Booking?.InventorySaleId)
                        .ConfigureAwait(false);
                }
                
                // Without business rules the edit cannot go on, so the user sees an error and the
                // busy state is cleared before returning.
                if (businessRulesData == null)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate(nameof(TranslationConstants.ErrorLabel)),
                        Translator.Translate(nameof(TranslationConstants.NoBusinessRulesMessage)),
                        Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);

                    await SetIsBusy(false).ConfigureAwait(false);
                    return;
                }
                
                // The metadata is built in edit mode from the rules, the loaded product types and
                // the item's service version, then stored in the shared metadata service. Its
                // Recurring flag chooses the page below.
                var metadataPayload = BuildMetadata.CreateMetadata(businessRulesData, false, edit: true, _productTypes, SelectedServiceItem.ServiceVersion);
                _bilingMetadataService.CreateMetadata(metadataPayload);
                var recurring = _bilingMetadataService.BusinessRulesMetadata.Recurring;

                if (_bilingMetadataService.BusinessRulesMetadata.RelatedBookings?.Any() == true)
                {
                    // Marks the related booking that matches the item's InventorySaleId as
                    // selected.
                    var relatedBooking = _bilingMetadataService.BusinessRulesMetadata.RelatedBookings.FirstOrDefault(x =>
                        x.InventorySaleId == SelectedServiceItem?.Booking?.InventorySaleId);
                    if (relatedBooking != null)
                    {
                        relatedBooking.IsSelected = true;
                    }
                }

                if (recurring)
                {
                    // Here monthly parking is recognised by the booking's ProductType, not
                    // RoomType. It goes to the parking page; other recurring sales go to the
                    // recurring page.
                    if (SelectedServiceItem?.Booking?.ProductType == ProductType.ParkingBayMonthly)
                    {
                        var parameters = new NavigationParameters
                        {
                            { NavParam.selectedEditParking.ToString(), SelectedServiceItem }
                        };
                        await NavigationService.NavigateAsync<AddParkingBillingViewModel>(parameters).ConfigureAwait(false);
                    }
                    else
                    {
                        var recurringServicesParameters = new NavigationParameters
                        {
                            { NavParam.saleItem.ToString(), SelectedServiceItem },
                            {NavParam.Category.ToString(), Category}
                        };
                        await NavigationService.NavigateAsync<RecurringBillingViewModel>(recurringServicesParameters).ConfigureAwait(false);
                    }
                }
                else
                {
                    var oneOffServicesParameters = new NavigationParameters
                    {
                        { NavParam.saleItem.ToString(), SelectedServiceItem },
                        { NavParam.Category.ToString(), Category }
                    };
                    await NavigationService.NavigateAsync<OneOffBillingViewModel>(oneOffServicesParameters).ConfigureAwait(false);
                }

                // The busy state is cleared after navigation finishes, on the success path only;
                // the catch clears it on failure.
                await SetIsBusy(false).ConfigureAwait(false);
            }
            catch (Exception ex) // Need to catch after busy is true
            {
                // Any failure after the busy state was set is recorded in telemetry and the busy
                // state is released, so the commands work again.
                Telemetry.TrackError(ex);
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Show Booking Action label
        /// </summary>
        /// <param name="saleItem"></param>
        private void ExecuteShowBookingActionMessageCommand(SaleItem saleItem)
        {
            // BookingAction 1 shows a termination-in-progress message and 2 a move-in-progress
            // message; any other value shows nothing. The message calls are not awaited.
            if (saleItem.BookingAction == 1)
            {
                DialogService.DisplayMessage(
                    Translator.Translate("SaleItemInformationLabel"),
                    Translator.Translate("TerminationInProgress"),
                    Translator.Translate("Ok"));
            }
            else if (saleItem.BookingAction == 2)
            {
                DialogService.DisplayMessage(
                    Translator.Translate("SaleItemInformationLabel"),
                    Translator.Translate("MoveInProgress"),
                    Translator.Translate("Ok"));
            }
        }

        /// <summary>
        /// Show delete confirmation message or full cancellation.
        /// </summary>
        private async Task ExecuteDeleteCommand()
        {
            if (Context.SelectedAccount.IsBlocked)
            {
                await ShowAccountIsBlockedMessage(SelectedCentreLocation).ConfigureAwait(false);
                return;
            }

            // The amount is formatted with the location currency and digit count. It is used only
            // by the plain delete message.
            var formattedAmount = _currency.FormatValue(SelectedServiceItem.TotalAmount, _priceFormating);
            // A sale with a booking is fully cancelled instead of deleted. Its dialog description
            // lists the product type, title, dates, amount and the contact's email.
            if (SelectedServiceItem?.Booking != null)
            {
                _fullCancellationDialog.Description =
                    $"Please confirm you want to fully cancel the following {SelectedServiceItem.Booking.ProductTypeName}:\nFrom {SelectedServiceItem.Title} - {SelectedServiceItem.StartDate} - {SelectedServiceItem.EndDate} - {SelectedServiceItem.FormattedTotalAmount}\nAn email will be sent to {Context.AssociatedContact.Email}";
                NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>(
                    "thl-warning", Translator.Translate("PleaseConfirmTitle"), _fullCancellationDialog);
            }
            else
            {
                // A sale without a booking gets the plain delete confirmation, with the text built
                // by CreateDeleteMessage.
                _confirmationDialog.Description = CreateDeleteMessage(formattedAmount);
                NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>(
                    "thl-warning", Translator.Translate("PleaseConfirmTitle"), _confirmationDialog);
            }
        }

        /// <summary>
        /// Executes submit full cancellation process initiation
        /// </summary>
        private async Task ExecuteFullCancellationAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // A new token source is created without cancelling the previous one. Its timeout
                // covers only the prepare step, because the confirm call below passes
                // CancellationToken.None.
                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));

                await NavigationService.PopDialog().ConfigureAwait(false);
                
                // Asks for the termination reasons that match the booking's product type. An empty
                // or null result throws, and the general catch turns that into an error message.
                var terminationReasons = await ManagerService.GetTerminationReasons((int)SelectedServiceItem.Booking.ProductType, true, false).ConfigureAwait(false);
                if (terminationReasons == null || !terminationReasons.Any())
                {
                    throw new Exception("No reason for fully cancellation currently available");
                }
                // The first reason's Id is used. A non-numeric Id makes
                // CreateFullCancellationObject throw.
                var terminationPayload = CreateFullCancellationObject(terminationReasons.FirstOrDefault().Id);

                var bookingTerminations =
                    await ManagerService.PrepareBookingTermination(terminationPayload, _cancellationTokenSource.Token).ConfigureAwait(false);
                var bookingTermination = bookingTerminations;
                // A null prepared termination ends the flow with an error, so no confirm request
                // is sent.
                if (bookingTermination == null)
                {
                    throw new Exception("Fully cancellation process failed to prepare request");
                }

                // The confirm step has no timeout and runs only after a successful prepare.
                await ManagerService.ConfirmBookingTermination(bookingTermination, CancellationToken.None).ConfigureAwait(false);
                TelemetryService.TrackActionEvent(
                    new SubmitFullCancellationTelemetryAction(
                        terminationPayload?.BookingId, 
                        terminationPayload?.TerminationReasonId.ToString(CultureInfo.InvariantCulture)));
                // After confirmation the user leaves this page, as after a successful delete.
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // As in the delete flow, the timeout message appears only while this view model is
                // still current.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate(nameof(TranslationConstants.Timeout)),
                        $"{string.Format(Translator.Translate(nameof(TranslationConstants.CancelAgreementTimeOutMessage)), SelectedServiceItem.Title)}",
                        Translator.Translate(nameof(TranslationConstants.Ok)))
                        .ConfigureAwait(false);
                }

                Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate(nameof(TranslationConstants.ErrorLabel)),
                    $"{string.Format(Translator.Translate(nameof(TranslationConstants.CancelAgreementErrorMessage)), SelectedServiceItem.Title)}",
                    Translator.Translate(nameof(TranslationConstants.Ok))).ConfigureAwait(false);

                Telemetry.TrackError(ex);
            }
            finally
            {
                // Runs on every path, so a failed cancellation still releases the busy state and
                // re-enables the commands.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates terminationObject required for full cancellation
        /// </summary>
        /// <returns></returns>
        private BookingTerminationDto CreateFullCancellationObject(string productTypeId)
        {
            // The argument must parse as an integer, which becomes the termination reason. Other
            // text throws, and the caller reports it as a cancellation error.
            if (!int.TryParse(productTypeId, out var terminationReasonId))
            {
                throw new Exception("Termination reason id is missing. Please try again later");
            }

            // The termination date is the next day and the notice date is today as UTC. For
            // example, a request made on day D ends the booking on D+1 with notice on D.
            var terminationPayload = new BookingTerminationDto
            {
                BookingId = SelectedServiceItem.Booking.Id,
                TerminationTypeId = (int)TerminationType.FullCancellation,
                TerminationReasonId = terminationReasonId,
                TerminationInitiatorId = (int)TerminationInitiator.Customer,
                TerminationDate = DateTime.Today.AddDays(1),
                NoticeDate = DateTimeHelper.AsUtc(DateTime.Today)
            };
            return terminationPayload;
        }

        /// <summary>
        /// Creates a message to display to the CT agent to let them know what will be deleted, e.g.
        /// Deleting Service from Apr-17 to Apr-17 - £194.00 from Booking 1/25912
        /// </summary>
        /// <param name="formattedAmount"></param>
        /// <returns></returns>
        private string CreateDeleteMessage(string formattedAmount)
        {
            var sb = new StringBuilder();
            // Builds the text piece by piece: title, dates, amount, then the booking reference if
            // one is found.
            sb.Append($"Deleting {SelectedServiceItem.Title} from ");
            var service = SelectedServiceItem;

            // Recurring items show a range such as "S to E"; one-off items show only their start
            // date, giving "Deleting X from S - amount".
            sb.Append(service.IsRecurring ? $"{service.StartDate} to {service.EndDate}" : service.StartDate);
            sb.Append($" - {formattedAmount}");

            // Here the booking is found by its Id, unlike LoadData, which matches InventorySaleId;
            // no match leaves out the booking suffix.
            var selectedBooking = _bookings?.FirstOrDefault(x => x.Id == SelectedServiceItem.BookingId.ToString());
            if (selectedBooking != null)
            {
                sb.Append($" from Booking {selectedBooking.SaleId}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Cancel any active operation
        /// </summary>
        private void TryCancelOperation()
        {
            // Only an existing source is cancelled and disposed. The next call relies on the
            // caller creating a new source right away.
            if (_cancellationTokenSource != null &&
                _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }
    }
}
