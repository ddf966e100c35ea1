/*
 * A view model for a screen where the user picks a billable service or product from a location's
 * catalogue and then continues to the next billing step. On navigation it reads mode flags for a
 * business lounge visit, volume sales or a short-stay booking, then loads parking inventory and
 * the catalogue, grouping services under their categories into GroupedServices. A new
 * GroupedServices, debounced search text and an applied service-type option each rebuild
 * FilteredServices through FilterServiceCatalogue. Continue fetches business rules for the
 * selected item according to the mode, stores metadata built from them in the shared billing
 * metadata service, and navigates to a page chosen from that metadata. Both selection and busy
 * state refresh the continue command's CanExecute.
 */
#pragma warning disable CS4014
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public class SelectBillingItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Milliseconds ExecuteFilterCommandAsync waits before comparing the search text, so only
        /// text left unchanged for half a second gets applied.
        /// </summary>
        private const int FilterWaitPeriod = 500;
        /// <summary>
        /// Catalogue id of the recurring parking service. Selecting it sends continue through the
        /// parking inventory check and to the parking page, and it is removed from the business
        /// lounge, volume sales and short-stay service lists.
        /// </summary>
        private const string ParkingRecurringId = "970";
        private readonly IBilingMetadataService _bilingMetadataService;
        private readonly IVolumeSalesService _volumeSalesService;
        /// <summary>
        /// Backing field for SelectedServiceItem, whose setter keeps each item's IsSelected flag in
        /// step with it.
        /// </summary>
        private BillingServiceItem _selectedService;
        private Command<BillingServiceItem> _itemSelectedCommand;
        private BusinessRulesMetadataDto _businessMetadata;
        /// <summary>
        /// Loaded on navigation and passed to BuildMetadata when the business rules are cached.
        /// </summary>
        private IEnumerable<ProductTypeStaticReference> _productTypes;

        private string _filter;
        /// <summary>
        /// Route key set by CacheBusinessRulesAndDetermineNavigation: "Parking", "Recurring" or
        /// "NonRecurring".
        /// </summary>
        private string _navigationToPage;
        /// <summary>
        /// Full categorized catalogue holding only categories with at least one item;
        /// FilteredServices is always derived from it.
        /// </summary>
        private IEnumerable<BillingServiceCategory> _groupedServices;
        private ObservableCollection<BillingServiceCategory> _filteredServices;
        private bool _showRecurringServices;
        /// <summary>
        /// Created on the first open of the filter dialog and reused afterwards, so the dialog
        /// keeps its options between openings.
        /// </summary>
        private SelectorDialogViewModel _serviceTypeFilter;
        /// <summary>
        /// Option last applied; it stays null until the dialog is first created, which FilterOption
        /// treats as All.
        /// </summary>
        private Option _appliedFilterOption;

        private InventoryDto _parkingInventory;

        private bool _isBusinessLoungeVisit;
        private Booking _shortStayBooking;
        private bool _isVolumeSales;

        private enum ServiceTypeFilterOption
        {
            All,
            OneOff,
            Recurring
        }

        /// <summary>
        /// The cast relies on InitializeFilter storing the enum values as each option's Item.
        /// </summary>
        private ServiceTypeFilterOption FilterOption => _appliedFilterOption == null
            ? ServiceTypeFilterOption.All
            : (ServiceTypeFilterOption) _appliedFilterOption.Item;

        /// <summary>
        /// Set to true in the constructor and cleared after the first load, so later navigations to
        /// the same instance don't reload the catalogue.
        /// </summary>
        private bool _reloadBookings = false;
        private const TelemetryEventId FilterDialogTelemetryEventId = TelemetryEventId.ServiceCatalogueList;

        /// <summary>
        /// Only switches to volume sales once OnNavigatedToAsync has read the flag.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => _isVolumeSales ? TelemetryRootEventId.SellVolume : TelemetryRootEventId.Billing;

        public SelectBillingItemViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IBilingMetadataService bilingMetadataService,
            IDialogService dialogService,
            ITranslator translatorService,
            Fenmetor.BribeTec.Common.Telemetry.ITelemetryService telemetryService,
            IVolumeSalesService volumeSalesService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            _bilingMetadataService = bilingMetadataService;
            // Starts with empty billing metadata; CacheBusinessRulesAndDetermineNavigation fills
            // it again on continue.
            _bilingMetadataService.ClearMetadata();
            _volumeSalesService = volumeSalesService;

            Title = Translator.Translate("AddSerivceOrProductTitle");
            Category = CategoryType.Billing;
            // Enabled only while CanExecuteContinue holds: an item is selected and the view is not
            // busy.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => CanExecuteContinue);
            // The command does not await the task; the debouncing happens inside
            // ExecuteFilterCommandAsync.
            FilterCommand = new Command(() => ExecuteFilterCommandAsync().ConfigureAwait(false));
            OpenFilterCommand = new Command(ExecuteOpenFilterCommand);
            _reloadBookings = true;

        }

        public AsyncCommand ContinueCommand { get; private set; }
        public Command FilterCommand { get; private set; }
        public Command OpenFilterCommand { get; private set; }

        /// <summary>
        /// Created once on first access. Tapping the item that is already selected deselects it
        /// through the setter, but telemetry still logs that tap.
        /// </summary>
        public Command<BillingServiceItem> ItemSelectedCommand => _itemSelectedCommand ??= new Command<BillingServiceItem>((item) =>
        {
            SelectedServiceItem = item;
            TelemetryService.TrackActionEvent(new SelectBillingItemTelemetryAction(item?.Id, item?.Title, item?.CategoryId));
        });

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SelectServiceOrProduct;

        public IEnumerable<BillingServiceCategory> GroupedServices
        {
            get => _groupedServices;
            set
            {
                // Rebuilds the visible list with the current search text and option only when a
                // different collection is assigned.
                if (SetProperty(ref _groupedServices, value))
                {
                    FilterServiceCatalogue(Filter, FilterOption);
                }
            }
        }

        public ObservableCollection<BillingServiceCategory> FilteredServices
        {
            get => _filteredServices;
            set
            {
                // IsCollectionEmpty is computed, so its change notification has to be raised here
                // by hand.
                if (SetProperty(ref _filteredServices, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                }
            }
        }

        public bool ShowRecurringServices
        {
            get => _showRecurringServices;
            set => SetProperty(ref _showRecurringServices, value);
        }

        public BusinessRulesMetadataDto BusinessRules
        {
            get => _businessMetadata;
            set
            {
                if (SetProperty(ref _businessMetadata, value))
                {
                    // Continue's availability is re-evaluated only when the rules object actually
                    // changes.
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public BillingServiceItem SelectedServiceItem
        {
            get => _selectedService;
            set
            {
                // Clears the flag on the previous item before it is replaced.
                if (_selectedService != null)
                {
                    _selectedService.IsSelected = false;
                }

                // Toggle: assigning the item that is already selected stores null, so tapping item
                // A twice leaves nothing selected.
                SetProperty(ref _selectedService, value == _selectedService ? null : value);

                if (_selectedService != null)
                {
                    _selectedService.IsSelected = true;
                }

                // Refreshed on every assignment, since either the item or its IsSelected flag has
                // changed.
                ContinueCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True both when FilteredServices is null and when it holds no categories.
        /// </summary>
        public bool IsCollectionEmpty => !FilteredServices?.Any() ?? true;

        public InventoryDto ParkingInventory
        {
            get => _parkingInventory;
            set => SetProperty(ref _parkingInventory, value);
        }

        /// <summary>
        /// Also checks the item's own IsSelected flag, so continue turns off if that flag is
        /// cleared elsewhere.
        /// </summary>
        private bool CanExecuteContinue => SelectedServiceItem != null && SelectedServiceItem.IsSelected && IsBusy == false;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Each flag is overwritten only when its parameter is present; an absent parameter
            // keeps the earlier value.
            if (navigationParameters.TryGetValue("businessLoungeVisit", out bool isBusinessLoungeVisit))
            {
                _isBusinessLoungeVisit = isBusinessLoungeVisit;
            }

            if (navigationParameters.TryGetValue("isVolumeSales", out bool isVolumeSales))
            {
                _isVolumeSales = isVolumeSales;
            }

            if (navigationParameters.TryGetValue("shortStayBooking", out Booking shortStayBooking))
            {
                _shortStayBooking = shortStayBooking;
            }

            // The customer context supplies the selected account, which the check below and the
            // business rule requests need.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            _productTypes = await ManagerService.GetProductTypes().ConfigureAwait(false);

            // Without a selected account it navigates back to CategoryViewModel, but the method
            // still runs on afterwards.
            if (Category == CategoryType.Billing && string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }

            // Volume sales data held for a different location than the selected centre is
            // discarded.
            if (_isVolumeSales && SelectedCentreLocation?.LocationNumber != _volumeSalesService.LocationNumber)
            {
                _volumeSalesService.ClearVolumeSales();
            }

            // Busy is raised around the load so continue stays disabled; LoadData reports its own
            // errors, so the busy flag is also reset after a failed load.
            if (_reloadBookings)
            {
                await SetIsBusy(true).ConfigureAwait(false);
                await LoadData().ConfigureAwait(false);
                await SetIsBusy(false).ConfigureAwait(false);
                _reloadBookings = false;
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // ContinueWith runs once the base task ends, whatever its outcome, and then
            // re-evaluates continue, which depends on IsBusy.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                ContinueCommand?.ChangeCanExecute();
            });
        }

        private async Task ExecuteFilterCommandAsync()
        {
            // Debounce: snapshot the text, wait, then go on only if it is unchanged. Typing "park"
            // and then "parki" within 500 ms makes the first call return and lets only the second
            // one apply.
            var filterBefore = Filter;
            await Task.Delay(FilterWaitPeriod).ConfigureAwait(false);

            // Text of one to three characters, such as "pa", is never applied; empty text does
            // pass and shows everything the service-type option allows.
            if (filterBefore != Filter || (Filter.Length <= 3 && !string.IsNullOrEmpty(Filter)))
            {
                return;
            }

            FilterServiceCatalogue(Filter, FilterOption);

            TelemetryService.TrackActionEvent(new SearchTextTelemetryAction(Filter));
        }

        private async Task ExecuteContinueCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Volume sales skips business rules and goes to the customer picker with the
                // service id; the return still runs the finally block.
                if (_isVolumeSales)
                {
                    var navigationParameters = new NavigationParameters
                    {
                        { "navigationParameter", nameof(CustomerBookingsViewModel) },
                        { "volumeSaleServiceId", SelectedServiceItem.Id },
                        { "Category", Category }
                    };

                    await NavigationService.NavigateAsync<CustomerPickerViewModel>(navigationParameters, false).ConfigureAwait(false);
                    return;
                }
                else if (SelectedServiceItem.Id == ParkingRecurringId)
                {
                    // Recurring parking needs the inventory that LoadData fetched; without it the
                    // user gets a message and stays on this page.
                    if (ParkingInventory == null)
                    {
                        await DialogService.DisplayMessage(
                            Translator.Translate("LblNoParking"),
                            Translator.Translate("NoParkingMessage"),
                            Translator.Translate("Ok")).ConfigureAwait(false);

                        return;
                    }

                    // Parking rules are requested with a fixed product type id and the loaded
                    // inventory id. The branches are tried in order, so the parking id check comes
                    // before the lounge and short-stay modes.
                    BusinessRules = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        SelectedServiceItem?.Id,
                        serviceSaleId: string.Empty,
                        productTypeId: 7000.ToString(),
                        inventoryId: ParkingInventory.Id).ConfigureAwait(false);

                }
                else if (_isBusinessLoungeVisit)
                {
                    // A business lounge visit asks for the rules with its own named product type.
                    BusinessRules = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        SelectedServiceItem?.Id,
                        serviceSaleId: string.Empty,
                        productTypeId: "BusinessLoungeVisit").ConfigureAwait(false);
                }
                else if (_shortStayBooking != null)
                {
                    // A short-stay booking sends its booking id as the inventory sale id.
                    BusinessRules = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        SelectedServiceItem?.Id,
                        serviceSaleId: string.Empty,
                        productTypeId: "ShortStayBooking",
                        inventorySaleId: _shortStayBooking.Id).ConfigureAwait(false);
                }
                else
                {
                    BusinessRules = await ManagerService.GetBusinessRule(
                        SelectedCentreLocation?.LocationNumber,
                        Context?.SelectedAccount?.Id,
                        SelectedServiceItem?.Id,
                        serviceSaleId: string.Empty).ConfigureAwait(false);
                }

                // A null result means there are no rules for this item, so the user is told and no
                // navigation happens.
                if (BusinessRules == null)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("NoBusinessRulesMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);

                    return;
                }

                // Has to run before the metadata is read below, because it stores the metadata
                // built from BusinessRules and sets the route key.
                CacheBusinessRulesAndDetermineNavigation();

                // The related booking marked as selected decides the route, and a name containing
                // "Direct" marks the sale as direct.
                var selectedBooking = _bilingMetadataService.BusinessRulesMetadata.RelatedBookings.FirstOrDefault(x => x.IsSelected.Equals(true));

                if (selectedBooking != null)
                {
                    _bilingMetadataService.BusinessRulesMetadata.IsDirectSale = selectedBooking.Name.Contains("Direct");
                    switch (_navigationToPage)
                    {
                        case "Recurring":
                            await NavigationService.NavigateAsync<RecurringBillingViewModel>().ConfigureAwait(false);
                            break;
                        case "NonRecurring":
                            var navigationParameters = new NavigationParameters
                            {
                                { "Category", Category }
                            };
                            await NavigationService.NavigateAsync<OneOffBillingViewModel>(navigationParameters).ConfigureAwait(false);
                            break;
                        case "Parking":
                            var parameters = new NavigationParameters
                            {
                                { "parkingInventory", ParkingInventory }
                            };

                            await NavigationService.NavigateAsync<ParkingSelectionViewModel>(parameters).ConfigureAwait(false);
                            break;
                    }
                } else
                {
                    // With no related booking selected, the customer bookings page opens instead,
                    // carrying the parking inventory.
                    var parameters = new NavigationParameters
                    {
                        { "parkingInventory", ParkingInventory }
                    };
                    await NavigationService.NavigateAsync<CustomerBookingsViewModel>(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Errors are tracked, not rethrown; the finally block then clears busy so continue
                // is available again.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test. A category whose title matches keeps all
        /// its items, limited only by the option, while any other category keeps only the items
        /// whose titles match. For example, filter "desk" keeps every item of "Hot Desk" but only
        /// "Desk hire" from "Meeting". Categories left with no items are dropped.
        /// </summary>
        private void FilterServiceCatalogue(string filter, ServiceTypeFilterOption filterOption)
        {
            var filteredList = new List<BillingServiceCategory>();

            foreach (var category in GroupedServices)
            {
                IEnumerable<BillingServiceItem> filteredServices;

                if (string.IsNullOrWhiteSpace(filter) || (category.Title != null && category.Title.ToLowerInvariant().Contains(filter.ToLowerInvariant())))
                {
                    if (filterOption == ServiceTypeFilterOption.All)
                    {
                        // category matches filter and filter is set to All
                        filteredServices = category;
                    }
                    else
                    {
                        // category matches filter and filter is not set to All
                        var isRecurring = filterOption == ServiceTypeFilterOption.Recurring;
                        // Where is lazy, so this query runs once for the Any check and again when
                        // the items are copied.
                        filteredServices = category.Where(service => service.IsRecurring == isRecurring);
                    }
                }
                else
                {
                    if (filterOption == ServiceTypeFilterOption.All)
                    {
                        // Category does not match and filter is set to All
                        filteredServices = category.Where(service => service.Title != null && service.Title.ToLowerInvariant().Contains(filter.ToLowerInvariant()));
                    }
                    else
                    {
                        // Category does not match and filter is not set to All
                        var isRecurring = filterOption == ServiceTypeFilterOption.Recurring;
                        filteredServices = category.Where(service => service.Title != null && service.Title.ToLowerInvariant().Contains(filter.ToLowerInvariant()) && service.IsRecurring == isRecurring);
                    }
                }

                if (filteredServices.Any())
                {
                    // Matches go into a copy of the category, which leaves the categories in
                    // GroupedServices unchanged.
                    var newCategory = category.CopyWithoutItems();

                    foreach (var serviceItem in filteredServices)
                    {
                        newCategory.Add(serviceItem);
                    }

                    filteredList.Add(newCategory);
                }
            }

            // Assigning a new collection raises change notifications for the list and for
            // IsCollectionEmpty.
            FilteredServices = filteredList.ToObservableCollection();
        }

        private void CacheBusinessRulesAndDetermineNavigation()
        {
            var metadata = BuildMetadata.CreateMetadata(BusinessRules, true, false, _productTypes);

            _bilingMetadataService.CreateMetadata(metadata);

            // The parking id overrides the recurring flag from the rules.
            if (SelectedServiceItem.Id == ParkingRecurringId)
            {
                _navigationToPage = "Parking";
            }
            else
            {
                _navigationToPage = _bilingMetadataService.BusinessRulesMetadata.Recurring
                    ? "Recurring"
                    : "NonRecurring";
            }
        }

        private async Task LoadData()
        {
            try
            {
                // Asks for parking inventory at the selected location from today to one year
                // ahead; a null result keeps the previous ParkingInventory.
                var parkingInventory =
                    await ManagerService.GetParkingInventory(SelectedCentreLocation?.LocationNumber, DateTime.Today,
                            DateTime.Today.AddYears(1), 1)
                        .ConfigureAwait(false);

                if (parkingInventory != null)
                {
                    ParkingInventory = parkingInventory;
                }

                var dtoCategories = await ManagerService
                    .GetCatalogueCategories(SelectedCentreLocation?.LocationNumber)
                    .ConfigureAwait(false);

                // Categories are sorted by name, and the loop below fills each one with its
                // services.
                var categories = dtoCategories?.OrderBy(x => x.Name).Select(BillingServiceCategory.FromDto).ToList();

                IEnumerable<ServiceItem> dtoServices;
                // Business lounge and volume sales both use GetBusinessLoungeCatalogueServices,
                // each passing its flag, which is true in its own branch, as isOneOff.
                if (_isBusinessLoungeVisit)
                {
                    dtoServices = await GetBusinessLoungeCatalogueServices(SelectedCentreLocation?.LocationNumber, _isBusinessLoungeVisit).ConfigureAwait(false);
                }
                else if (_isVolumeSales)
                {
                    dtoServices = await GetBusinessLoungeCatalogueServices(SelectedCentreLocation?.LocationNumber, _isVolumeSales).ConfigureAwait(false);
                }
                else if (_shortStayBooking != null)
                {
                    // The booking's product type is sent as the string of its numeric enum value.
                    dtoServices = await GetShortStayBookingCatalogueServices(
                        SelectedCentreLocation?.LocationNumber, 
                        ((int)_shortStayBooking.ProductType).ToString()).ConfigureAwait(false);
                }
                else
                {
                    // The default mode reads SelectedCentreLocation without a null check.
                    dtoServices = await ManagerService
                        .GetCatalogueServices(SelectedCentreLocation.LocationNumber)
                        .ConfigureAwait(true);
                }

                var services = dtoServices?.OrderBy(x => x.Name).Select(BillingServiceItem.FromDto).ToList();

                // Volume sales never sets this flag, so it keeps its earlier value, which is false
                // unless it was set before.
                if (!_isVolumeSales)
                {
                    // Recurring services are shown only when the selected centre's location number
                    // equals the selected account's location number.
                    var showRecurringServices = SelectedCentreLocation?.LocationNumber != null &&
                                                Context?.LocationNumber != null &&
                                                SelectedCentreLocation.LocationNumber == Context.SelectedAccount.LocationNumber;
                    ShowRecurringServices = showRecurringServices;
                }
                

                foreach (var category in categories ?? Enumerable.Empty<BillingServiceCategory>())
                {
                    // Services are matched to a category by comparing CategoryId with the string
                    // form of the category id.
                    var categoryServices = services.Where(x => x.CategoryId == category.Id.ToString()).ToList();

                    foreach (var service in categoryServices)
                    {
                        if (service.IsRecurring && !ShowRecurringServices)
                        {
                            continue;
                        }

                        // Each service goes in as a new item that carries the category title and
                        // gets an icon chosen by whether it recurs; skipped recurring services
                        // never reach any category.
                        category.Add(new BillingServiceItem
                        {
                            Id = service.Id,
                            Title = service.Title,
                            CategoryTitle = category.Title,
                            IsRecurring = service.IsRecurring,
                            Icon = service.IsRecurring ? "thl-recurring" : "thl-cart-1"
                        });
                    }
                }

                // Empty categories are dropped, and the GroupedServices setter then rebuilds
                // FilteredServices.
                GroupedServices = categories?.Where(serviceItem => serviceItem.Count > 0).ToList();
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
        }

        private async Task<IEnumerable<ServiceItem>> GetShortStayBookingCatalogueServices(string locationNumber, string bookingProductType)
        {
            var shortStayServiceItems = await ManagerService
                .GetCatalogueServices(locationNumber, productTypeId: bookingProductType).ConfigureAwait(true);

            // The recurring parking service is removed from the short-stay list.
            return shortStayServiceItems.Where(x => x.Id != ParkingRecurringId);
        }

        private async Task<IEnumerable<ServiceItem>> GetBusinessLoungeCatalogueServices(string locationNumber, bool isOneOff)
        {
            var businessLoungeServiceItems = await ManagerService
                .GetCatalogueServices(locationNumber, isOneOff: isOneOff).ConfigureAwait(true);

            // The recurring parking service is removed from this list as well.
            return businessLoungeServiceItems.Where(x => x.Id != ParkingRecurringId);
        }

        private void ExecuteOpenFilterCommand()
        {
            if (_serviceTypeFilter == null)
            {
                InitializeFilter();
            }

            // Each opening shows the last applied option, so a choice left unapplied in an earlier
            // opening is discarded.
            _serviceTypeFilter.SelectedOption = _appliedFilterOption;

            NavigationService.TryDisplayDialogWithContent<SelectorDialogViewModel>("thl-filter-fill", "Filter", _serviceTypeFilter);
        }

        private void InitializeFilter()
        {
            var filterOptions = new List<Option>
            {
                new Option(ServiceTypeFilterOption.All, Translator.Translate("FilterOptionAll"), Translator.Translate("OneoffAndRecurringFilterOption"), true),
                new Option(ServiceTypeFilterOption.OneOff, Translator.Translate("OneOffFilterOption"), Translator.Translate("OneOffFilterOptionVariation"), false),
                new Option(ServiceTypeFilterOption.Recurring, Translator.Translate("RecurringFilterOption"), Translator.Translate("RecurringFilterOption"), false)
            };

            // Apply ignores the option argument and reads the dialog's SelectedOption instead.
            _serviceTypeFilter = new SelectorDialogViewModel(filterOptions, FilterDialogTelemetryEventId)
            {
                ApplyCommand = new AsyncCommand<Option>(async option =>
                    await ExecuteApplyFilterCommand(true).ConfigureAwait(false))
            };

            // Records the dialog's initial selection as the applied option, so FilterOption reads
            // from the dialog from now on.
            _appliedFilterOption = _serviceTypeFilter.SelectedOption;
        }

        private async Task ExecuteApplyFilterCommand(bool popDialog)
        {
            if (popDialog)
            {
                // The dialog is closed before the selection is compared, so it closes even when
                // nothing changes.
                await NavigationService.PopDialog().ConfigureAwait(false);
            }

            // Nothing happens when no option is selected or the same option object is already
            // applied; otherwise the list is filtered again.
            if (_serviceTypeFilter.SelectedOption == null || _appliedFilterOption == _serviceTypeFilter.SelectedOption)
            {
                return;
            }

            _appliedFilterOption = _serviceTypeFilter.SelectedOption;
            FilterServiceCatalogue(Filter, FilterOption);
        }
    }
}
