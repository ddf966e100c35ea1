/*
 * Lets the user pick one of the related bookings held in the shared billing metadata service, then
 * updates that metadata and opens the billing screen that fits it. OnNavigatingToAsync records the
 * volume-sales flag, and OnNavigatedToAsync loads the customer and centre contexts, the bookings
 * and the product types, going back when no account is selected. The SelectedBooking setter clears
 * the previous booking's IsSelected flag, sets the new one's and refreshes ContinueCommand.
 * Continue first rewrites the business-rules metadata, fetching fresh rules from the API on the
 * recurring route, then either goes back or picks a page from NavigationPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public class CustomerBookingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds either the full RelatedBookings from the metadata service or a filtered subset;
        /// both contain the same booking objects, so IsSelected flags set here show up in the
        /// shared metadata.
        /// </summary>
        private IEnumerable<RelationshipBooking> _customerBookings;
        /// <summary>
        /// Null until LoadBookings finishes. While null, the short-stay check in
        /// UpdateBookingsBusinessRules is false and RefreshBusinessRules passes null on to
        /// BuildMetadata.
        /// </summary>
        private IEnumerable<ProductTypeStaticReference> _productTypes;
        private RelationshipBooking _selectedBooking;
        private string _filter;
        /// <summary>
        /// Read from the "changeBooking" navigation parameter; when true, Continue goes back
        /// instead of forward.
        /// </summary>
        private bool _changeBooking;
        private Command<RelationshipBooking> _itemSelectedCommand;
        /// <summary>
        /// Only forwarded, and only when the route is "Parking".
        /// </summary>
        private InventoryDto _parkingInventory;
        private NavigationItem _centerContext;
        /// <summary>
        /// Set in OnNavigatingToAsync and used only to choose the telemetry root event.
        /// </summary>
        private bool _isVolumeSales;
        private IBilingMetadataService _billingMetadataService;

        public CustomerBookingsViewModel(INavigationService navigationService,
                                         INavigationStore navigationStore,
                                         IToastMessageHelper toastMessageHelper,
                                         IApiService managerService,
                                         ITranslator translator,
                                         IBilingMetadataService billingMetadataService,
                                         ITelemetryService telemetryService,
                                         IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("SelectBooking");
            Category = CategoryType.NonRecurring;
            _billingMetadataService = billingMetadataService;
            // Continue is enabled only while a booking is selected and its IsSelected flag is
            // true; the SelectedBooking setter calls ChangeCanExecute so the button follows the
            // selection.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedBooking?.IsSelected ?? false);
            ChangeContextContactCommand = new Command(async () => await ExecuteChangeContactCommandAsync().ConfigureAwait(false));
        }

        public Command ChangeContextContactCommand { get; private set; }

        public AsyncCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Created once on first access. Each tap sets the selection and sends "UnfocusSearchBar"
        /// from this view model to MessagingCenter subscribers.
        /// </summary>
        public Command<RelationshipBooking> ItemSelectedCommand
            => _itemSelectedCommand ?? (_itemSelectedCommand = new Command<RelationshipBooking>(item =>
            {
                SelectedBooking = item;
                MessagingCenter.Send(this, "UnfocusSearchBar");
            }));

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewCustomerBookings;

        public override TelemetryRootEventId TelemetryRootEventId => _isVolumeSales ? TelemetryRootEventId.AddVolumeSales : TelemetryRootEventId.AddPackage;

        /// <summary>
        /// True for a null or empty list: a null list gives !null, which is null, so ?? yields
        /// true.
        /// </summary>
        public bool IsBookingCollectionEmpty => !CustomerBookings?.Any() ?? true;

        public IEnumerable<RelationshipBooking> CustomerBookings
        {
            get => _customerBookings;
            set
            {
                // Only a real change raises IsBookingCollectionEmpty and re-derives the selection
                // from the IsSelected flags. If a filter drops the selected booking,
                // FirstOrDefault returns null, the setter clears the old flag and Continue is
                // disabled.
                if (SetProperty(ref _customerBookings, value))
                {
                    OnPropertyChanged(nameof(IsBookingCollectionEmpty));
                    SelectedBooking = _customerBookings?.FirstOrDefault(x => x.IsSelected);
                }
            }
        }

        public NavigationItem CenterContext
        {
            get => _centerContext;
            set => SetProperty(ref _centerContext, value);
        }

        public IBilingMetadataService BilingMetadataService
        {
            get => _billingMetadataService;
            set => SetProperty(ref _billingMetadataService, value);
        }

        public string Filter
        {
            get => _filter;
            set
            {
                // Ignored while busy, so typing during loading does not replace the list.
                // Filtering always starts from the full RelatedBookings, so a shorter filter
                // widens the results, and an empty filter matches every booking because
                // Contains("") is true. The match ignores case: "dir" matches "Direct Parking".
                if (SetProperty(ref _filter, value) && !IsBusy)
                {
                    CustomerBookings = _billingMetadataService?.BusinessRulesMetadata?.RelatedBookings?
                        .Where(a => a.Name.ToLowerInvariant().Contains(_filter.ToLowerInvariant()))?.ToObservableCollection();
                }
            }
        }

        public RelationshipBooking SelectedBooking
        {
            get => _selectedBooking;
            set
            {
                // Clearing the old flag before assigning keeps at most one booking flagged through
                // this setter.
                if (_selectedBooking != null)
                {
                    _selectedBooking.IsSelected = false;
                }

                SetProperty(ref _selectedBooking, value);
                if (_selectedBooking != null)
                {
                    _selectedBooking.IsSelected = true;
                }

                ContinueCommand?.ChangeCanExecute();
            }
        }

        public string NavigationPage
        {
            get
            {
                // The checks run in this order, so ServiceId 970 wins over Recurring. Category is
                // NonRecurring from the constructor, so "VolumeSales" needs Category to be changed
                // from outside this class.
                if (_billingMetadataService.BusinessRulesMetadata.ServiceId == 970)
                {
                    return "Parking";
                }

                if (_billingMetadataService.BusinessRulesMetadata.Recurring)
                {
                    return "Recurring";
                }

                if (Category == CategoryType.NonRecurring)
                {
                    return "NonRecurring";
                }

                return "VolumeSales";
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // A missing key leaves the earlier value in place.
            if (navigationParameters.TryGetValue("isVolumeSales", out bool isVolumeSales))
            {
                _isVolumeSales = isVolumeSales;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(true);
                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
                CenterContext = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);
                // Without an account, loading is skipped; the finally block still clears the busy
                // state.
                if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
                {
                    await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
                    return;
                }

                // Runs while IsBusy is true, so Filter changes made meanwhile are ignored.
                await LoadBookings();

                // A missing or null inventory keeps any earlier value.
                if (navigationParameters.TryGetValue("parkingInventory", out InventoryDto parkingInventory) && parkingInventory != null)
                {
                    this._parkingInventory = parkingInventory;
                }

                // Read after loading, so an exception in LoadBookings leaves the parking inventory
                // and changeBooking unchanged.
                if (navigationParameters.TryGetValue("changeBooking", out bool changeBooking))
                {
                    _changeBooking = changeBooking;
                }
            }
            catch (Exception ex)
            {
                // Errors are only tracked; the user sees no message from here.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task ExecuteContinueCommand()
        {
            // The metadata is updated before navigating so the next page reads the new values. If
            // the refresh fails it shows a dialog inside UpdateBookingsBusinessRules, and the
            // navigation below still runs.
            await UpdateBookingsBusinessRules().ConfigureAwait(false);
            if (_changeBooking)
            {
                await NavigationService.NavigateBackAsync().ConfigureAwait(false);
            }
            else
            {
                // NavigationPage is evaluated after the update, so rules refreshed on the
                // recurring route can change which page opens.
                switch (NavigationPage)
                {
                    case "Recurring":
                        await NavigationService.NavigateAsync<RecurringBillingViewModel>().ConfigureAwait(false);
                        break;

                    case "NonRecurring":
                        // Passes this page's Category under the key "Category".
                        var navigationParameters = new NavigationParameters
                        {
                            { nameof(Category), Category }
                        };
                        await NavigationService.NavigateAsync<OneOffBillingViewModel>(navigationParameters).ConfigureAwait(false);
                        break;

                    case "VolumeSales":
                        await NavigationService.NavigateAsync<VolumeSalesViewModel>().ConfigureAwait(false);
                        break;

                    case "Parking":
                        // Forwards the inventory received on arrival, which is null if none was
                        // passed.
                        var parameters = new NavigationParameters
                                            {
                                                { "parkingInventory", _parkingInventory }
                                            };
                        await NavigationService.NavigateAsync<ParkingSelectionViewModel>(parameters).ConfigureAwait(false);
                        break;
                }
            }
        }

        private async Task UpdateBookingsBusinessRules()
        {
            // Because of &&, rules are fetched from the API only on the "Recurring" route; a
            // failed fetch stops the flag updates below.
            if (NavigationPage == "Recurring" && !await RefreshBusinessRules().ConfigureAwait(false))
            {
                return;
            }

            // A booking whose product type is not flagged long-term marks the sale as short stay,
            // and then IsDirectSale is not updated. If _productTypes is not loaded, the booking is
            // not treated as short stay.
            if (_productTypes?.Any(x => x.Id == _selectedBooking?.ProductTypeId.ToString() && !x.Options?.IsLongTerm == true) == true)
            {
                // The flags are only ever set here, never reset: IsShortStay becomes true and is
                // not cleared by choosing another booking later.
                _billingMetadataService.BusinessRulesMetadata.IsShortStay = true;
            }
            else if (!string.IsNullOrEmpty(_selectedBooking.Name))
            {
                // Contains is case-sensitive: "Direct Parking" gives true, while "direct parking"
                // or "Standard" gives false.
                _billingMetadataService.BusinessRulesMetadata.IsDirectSale = _selectedBooking.Name.Contains("Direct");
            }
        }

        private async Task<bool> RefreshBusinessRules()
        {
            // Requests rules for the centre, account, current service and the chosen booking's
            // sale and product type; the fourth argument is passed as an empty string.
            var businessRulesDto = await ManagerService.GetBusinessRule(
                SelectedCentreLocation?.LocationNumber,
                Context?.SelectedAccount?.Id,
                _billingMetadataService.BusinessRulesMetadata.ServiceId.ToString(),
                string.Empty,
                _selectedBooking.InventorySaleId,
                _selectedBooking.ProductTypeId.ToString()).ConfigureAwait(false);

            // A null result shows a translated error dialog and returns false, so the caller skips
            // the flag updates.
            if (businessRulesDto == null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return false;
            }

            // Replaces the shared metadata with one built from the fetched rules. The chosen
            // booking is then matched by InventorySaleId in the new RelatedBookings and flagged,
            // so later readers can find it through IsSelected.
            var businessRules = BuildMetadata.CreateMetadata(businessRulesDto, true, false, _productTypes);
            _billingMetadataService.CreateMetadata(businessRules);
            _billingMetadataService.BusinessRulesMetadata.RelatedBookings.FirstOrDefault(x => x.InventorySaleId == _selectedBooking.InventorySaleId).IsSelected = true;
            return true;
        }

        private async Task LoadBookings()
        {
            // Assigning through the property shows the list and restores any selection already
            // flagged in the metadata before product types are fetched.
            CustomerBookings = _billingMetadataService.BusinessRulesMetadata.RelatedBookings;
            _productTypes = await ManagerService.GetProductTypes().ConfigureAwait(false);
        }

        private async Task ExecuteChangeContactCommandAsync()
        {
            try
            {
                // Copies the current account into an AccountSearchResult for the contact picker,
                // together with a flag that marks the visit as a contact change.
                var selectedAccount = new AccountSearchResult(Context?.SelectedAccount);
                var parameters = new NavigationParameters
                                     {
                                         { "changeContactContext", true },
                                         { "selectedAccount", selectedAccount },
                                         { nameof(Category), Category }
                                     };
                await NavigationService.NavigateAsync<ContactPickerViewModel>(parameters).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
