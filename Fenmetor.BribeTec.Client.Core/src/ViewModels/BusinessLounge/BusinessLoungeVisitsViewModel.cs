/*
 * Lists the lounge visits for the current centre so the user can filter them, pick one to check
 * out, or start a new booking. On navigation the cached centre context is compared with the
 * current one, and when the location changed the list is reset and reloaded from the API, with
 * contact and company names filled in by a second customer search. Setting BusinessLoungeVisits
 * rebuilds FilteredBusinessLoungeVisits, which in turn clears the selection. Selecting a visit
 * toggles its IsSelected flag and re-evaluates whether ContinueCommand can run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    public class BusinessLoungeVisitsViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the time format that check-in dates are rendered with when matching filter
        /// text.
        /// </summary>
        readonly IFormatSource _timeFormatSource;

        /// <summary>
        /// Sorted view bound to the list; it is replaced with a new collection on every filter,
        /// never changed in place.
        /// </summary>
        private ObservableCollection<BusinessLoungeVisit> _filteredBusinessLoungeVisits;
        private BusinessLoungeVisit _selectedBusinessLoungeVisit;
        private string _filter;
        /// <summary>
        /// Full, unfiltered set of visits for the current location.
        /// </summary>
        private ObservableCollection<BusinessLoungeVisit> _businessLoungeVisits;

        public BusinessLoungeVisitsViewModel(
            INavigationService navigationService,
            Fenmetor.BribeTec.Client.Services.INavigationStore navigationStore,
            IApiService managerService,
            Fenmetor.BribeTec.Common.Util.FormatSource.IFormatSourceFactory formatSourceFactory,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService) : base(navigationService, navigationStore, managerService, null, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("ReceiveAVisitorLoungeTitle");
            Category = Fenmetor.BribeTec.Common.Data.CategoryType.BusinessLounge;

            _timeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            AddCommand = new Command(async () => await ExecuteAddCommandAsync().ConfigureAwait(false));
            // Continue is enabled only while a selected visit carries IsSelected; the
            // SelectedBusinessLoungeVisit setter calls ChangeCanExecute so this is re-checked.
            ContinueCommand = new Command(async () => await ExecuteContinueCommandAsync().ConfigureAwait(false), () => SelectedBusinessLoungeVisit?.IsSelected ?? false);
            // Filter is read when the command runs, so the latest search text is used.
            SearchBusinessLoungeVisitsCommand = new Command(async () =>
                await ExecuteSearchBusinessLoungeVisitsCommand(Filter).ConfigureAwait(false));

            // Assigning the tapped item goes through the toggling setter, so tapping the selected
            // visit again deselects it.
            SelectBusinessLoungeVisitCommand = new Command<BusinessLoungeVisit>(async item => SelectedBusinessLoungeVisit = item);
        }

        public Command SearchBusinessLoungeVisitsCommand { get; }
        public Command ContinueCommand { get; }
        public Command AddCommand { get; }

        public Command<BusinessLoungeVisit> SelectBusinessLoungeVisitCommand { get; }
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewBusinessLoungeVisits;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ReceiveAVisitor;

        public ObservableCollection<BusinessLoungeVisit> FilteredBusinessLoungeVisits
        {
            get => _filteredBusinessLoungeVisits;
            set
            {
                // A new list may no longer contain the old selection, so the selection is cleared
                // and IsCollectionEmpty is re-raised.
                if (SetProperty(ref _filteredBusinessLoungeVisits, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                    SelectedBusinessLoungeVisit = null;
                }
            }
        }

        public ObservableCollection<BusinessLoungeVisit> BusinessLoungeVisits
        {
            get => _businessLoungeVisits;
            set
            {
                if (SetProperty(ref _businessLoungeVisits, value))
                {
                    // A new source always resets to the unfiltered, date-sorted view; the current
                    // Filter text is not reapplied.
                    FilteredBusinessLoungeVisits = FilterBusinessLoungeVisits(string.Empty);
                }
            }
        }

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public BusinessLoungeVisit SelectedBusinessLoungeVisit
        {
            get => _selectedBusinessLoungeVisit;
            set
            {
                // Unflag the previous item first so at most one visit is marked selected.
                if (_selectedBusinessLoungeVisit != null)
                {
                    _selectedBusinessLoungeVisit.IsSelected = false;
                }

                // Assigning the current item yields null, which makes selection a toggle: tap A
                // selects A, tap A again clears it, tap B unflags A and flags B.
                SetProperty(ref _selectedBusinessLoungeVisit, value == _selectedBusinessLoungeVisit ? null : value);

                if (_selectedBusinessLoungeVisit != null)
                {
                    _selectedBusinessLoungeVisit.IsSelected = true;
                }

                // The null-conditional call tolerates the setter running before ContinueCommand
                // has been assigned.
                ContinueCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True when the filtered list is null (the ?? fallback) or has no items.
        /// </summary>
        public bool IsCollectionEmpty => !FilteredBusinessLoungeVisits?.Any() ?? true;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Back navigation keeps the existing list unless the caller passed
            // "shouldReloadSection"; other navigation modes go on to the location check.
            if (!navigationParameters.ContainsKey("shouldReloadSection") && navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            var context = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);
            // The list is reloaded only when the location number differs, as on the first visit
            // when Context is still null; clearing the list and filter first keeps the previous
            // centre's visits from showing.
            if (Context?.LocationNumber != context.LocationNumber)
            {
                Context = context;
                BusinessLoungeVisits = new ObservableCollection<BusinessLoungeVisit>();
                Filter = string.Empty;
                await GetBusinessLoungeVisits().ConfigureAwait(false);
            }
        }

        private async Task ExecuteSearchBusinessLoungeVisitsCommand(string text)
        {
            // Nothing to filter when no visits are loaded, so the busy indicator is not toggled.
            if (BusinessLoungeVisits.Any())
            {
                await SetIsBusy(true).ConfigureAwait(false);
                FilteredBusinessLoungeVisits = FilterBusinessLoungeVisits(text);
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private ObservableCollection<BusinessLoungeVisit> FilterBusinessLoungeVisits(string text)
        {
            // Empty text keeps every visit; either way the result is ordered by ascending
            // CheckInDate into a new collection, and a null source gives null.
            var filtered = string.IsNullOrEmpty(text)
                ? BusinessLoungeVisits
                : BusinessLoungeVisits?.Where(mr => MatchFilter(mr, text));

            return filtered?.OrderBy(r => r.CheckInDate).ToObservableCollection();
        }

        /// <summary>
        /// Case-insensitive substring match on company or contact name, e.g. "acm" matches "Acme
        /// Ltd"; the check-in time is compared as its formatted string.
        /// </summary>
        private bool MatchFilter(BusinessLoungeVisit booking, string text) =>
            booking.CompanyName?.ToLowerInvariant().Contains(text.ToLowerInvariant()) == true ||
            booking.ContactName?.ToLowerInvariant().Contains(text.ToLowerInvariant()) == true ||
            booking.CheckInDate
                .ToString(_timeFormatSource.GetFormat(DateTimeFormats.Time))
                .Contains(text.ToLowerInvariant());

        private async Task ExecuteContinueCommandAsync()
        {
            // The check-out page receives the chosen visit under the "selectedBusinessLoungeVisit"
            // key.
            var parameters = new Utils.Navigation.NavigationParameters
            {
                { "selectedBusinessLoungeVisit", SelectedBusinessLoungeVisit }
            };
            await NavigationService.NavigateAsync<BusinessLoungeCheckOutViewModel>(parameters).ConfigureAwait(false);
        }

        private async Task ExecuteAddCommandAsync()
        {
            // Tells the customer picker which page to continue to and carries this view's
            // category.
            var parameters = new Utils.Navigation.NavigationParameters()
            {
                { "navigationParameter", nameof(BusinessLoungeBookingDetailsViewModel)},
                { nameof(Category), Category }
            };
            await NavigationService.NavigateAsync<CustomerPickerViewModel>(parameters, true).ConfigureAwait(false);
        }

        private async Task GetBusinessLoungeVisits()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Visits are fetched for the location chosen in OnNavigatedToAsync.
                var businessLoungeVisitsDto = await ManagerService.GetLoungeVisits(Context.LocationNumber).ConfigureAwait(false);

                // A null response leaves the empty collection set before loading.
                if (businessLoungeVisitsDto != null)
                {
                    var loungeVisits = businessLoungeVisitsDto.Select(BusinessLoungeVisit.FromDto);
                    // Materialising to a list means the names written during resolution land on
                    // the same objects that are displayed.
                    var resolvedLoungeVisits = await ResolveContactNames(loungeVisits.ToList()).ConfigureAwait(false);

                    BusinessLoungeVisits = resolvedLoungeVisits?.ToObservableCollection();
                }
            }
            catch (Exception ex)
            {
                // Failures are tracked, not rethrown, and the finally block always clears the busy
                // state.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task<IEnumerable<BusinessLoungeVisit>> ResolveContactNames(List<BusinessLoungeVisit> businessLoungeVisits)
        {
            // One search covers all distinct contact ids instead of one request per visit.
            var searchParams = new CustomerSearchParams
            {
                Filter = new MultipleContactsByContactIdRule(businessLoungeVisits.Select(x => x.ContactId).Distinct().ToArray()),
            };

            try
            {
                var hostContacts = await ManagerService.SearchCustomers(null, searchParams).ConfigureAwait(false);
                foreach (var visit in businessLoungeVisits)
                {
                    // Results that are not ContactSearchResult are skipped when matching by
                    // ContactId.
                    var contact = hostContacts?.FirstOrDefault(h => (h as ContactSearchResult)?.ContactId == visit.ContactId) as ContactSearchResult;
                    // With no matching contact both parts are null, so ContactName becomes a
                    // single space and CompanyName null.
                    visit.ContactName = contact?.ContactFirstName + " " + contact?.ContactLastName;
                    visit.CompanyName = contact?.AccountName;
                }
            }
            catch (Exception ex)
            {
                // A failed search still returns the visits, just without resolved names, so the
                // list can be shown.
                Telemetry.TrackError(ex);
            }

            return businessLoungeVisits?.ToObservableCollection();
        }
    }
}
