/*
 * Drives the customer picker screen, where the user searches for companies and contacts, narrows
 * the results with a customer-type filter, and picks one to continue. The constructor builds the
 * filter dialog, wires the commands and starts LoadDataAsync, which picks a centre and runs the
 * first search. Each search builds a fresh paged data source. Every page passes through
 * RemoveDuplicates and GroupResultsByCustomer before it replaces SearchResult. Choosing a customer
 * saves an AccountContext and then moves to the page named by the navigation parameter the screen
 * was opened with, or back to the caller.
 */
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
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.ViewModels
{
    /// <summary>
    /// Search state lives in the bindable Filter text, SelectedSearchMethod, the centre in
    /// _selectedCenter and the applied filter option; each search rebuilds SearchResult from these.
    /// </summary>
    public class CustomerPickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared against the ids of the user's authorized modules in IsBypassEnabled; holding
        /// that module lifts the country restriction on global searches.
        /// </summary>
        private const string HasGlobalAccess = "300120000";
        /// <summary>
        /// Shortest non-empty search text that SearchCommand accepts.
        /// </summary>
        private const int MinimumRequiredFilterLength = 4;
        private readonly IBilingMetadataService _breService;
        /// <summary>
        /// Search text bound to the search bar. It is sent as the query, used for the
        /// account-number rule, matched against contact membership ids in RemoveDuplicates, and
        /// prefilled as the new company name.
        /// </summary>
        private string _filter;
        private Command<CustomerSearchResult> _itemSelectedCommand;
        /// <summary>
        /// The search mode: 1 means global search, and any other value searches the selected
        /// centre.
        /// </summary>
        private int _selectedSearchMethod;
        private CustomerSearchResult _selectedSearchResult;
        /// <summary>
        /// Paged source for the current search, replaced on every new search so LoadMore pages the
        /// latest query; null until the first search starts.
        /// </summary>
        private VirtualizedDataSource<CustomerSearchResult> _dataSource;
        /// <summary>
        /// The centre whose location and corporate venture limit non-global searches. LoadDataAsync
        /// sets it before the first search, and GetSearchParams reads it.
        /// </summary>
        private Location _selectedCenter;
        private ObservableCollection<Filter> _filtersApplied = new ObservableCollection<Filter>();
        private ObservableCollection<CustomerSearchListGroup> _searchResult = new ObservableCollection<CustomerSearchListGroup>();
        /// <summary>
        /// Filter dialog view model; its SelectedOption is what the user is choosing, while
        /// _appliedFilterOption is what searches actually use.
        /// </summary>
        private SelectorDialogViewModel _customerTypeFilter;
        private bool _isAddContactVisible = true;
        /// <summary>
        /// The customer-type option the last search used. It only changes in InitializeFilter and
        /// ExecuteApplyFilterCommand.
        /// </summary>
        private Option _appliedFilterOption;
        /// <summary>
        /// Set from the "volumeSaleServiceId" navigation parameter. When present, a blocked account
        /// stops selection, and the bookings page is opened in volume-sales mode.
        /// </summary>
        private string _volumeSaleServiceId;
        /// <summary>
        /// Name of the page to open after a customer is chosen, read from the "navigationParameter"
        /// navigation parameter; when empty, SelectCustomer navigates back instead.
        /// </summary>
        private string _navigationParameter;

        public CustomerPickerViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            ISettingsService settingsService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IBilingMetadataService bilingMetadata)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("SelectCustomerTitle");
            _breService = bilingMetadata;

            // Must run before LoadDataAsync, because the first search reads _appliedFilterOption
            // and ExecuteSearchCommand reads _customerTypeFilter.
            InitializeFilter();
            
            // Empty text is allowed so that clearing the box searches again; otherwise at least
            // four characters are needed, e.g. "abc" is refused and "abcd" runs.
            SearchCommand = new AsyncCommand<string>(ExecuteSearchCommand, (text) => string.IsNullOrEmpty(text) || text.Length >= MinimumRequiredFilterLength);
            ReturnCommand = new AsyncCommand<string>(ExecuteSearchCommand);
            LoadMoreCommand = new Command(async () => await LoadMore().ConfigureAwait(false));
            // Enabled only while idle and with a selection; the SelectedSearchResult setter
            // refreshes this state.
            ContinueCommand = new Command(async () => await SelectCustomer(SelectedSearchResult).ConfigureAwait(true), () => !IsBusy && SelectedSearchResult != null);
            OpenFilterCommand = new Command(async () => await ExecuteOpenFilterCommand().ConfigureAwait(false));
            ShowDetailsCommand = new Command(async () => await ExecuteShowDetailsCommand().ConfigureAwait(false), () => SelectedSearchResult != null);
            AddContactCommand = new AsyncCommand(ExecuteAddContactCommand, () => SelectedSearchResult != null);
            AddCompanyCommand = new AsyncCommand(ExecuteAddCompanyCommandAsync);
            // The returned task is not awaited, so the command returns at once while the filter
            // reset and search go on.
            RemoveFilterCommand = new Command(() => OnRemoveFilterTapped().ConfigureAwait(false));

            Category = CategoryType.SearchCompany;
            // Kept in Initialized so callers can wait for the first centre lookup and search to
            // finish.
            Initialized = LoadDataAsync();
        }

        #region COMMANDS

        public Command RemoveFilterCommand { get; private set; }

        public Command OpenFilterCommand { get; private set; }
        
        public AsyncCommand<string> SearchCommand { get; }
        
        public AsyncCommand<string> ReturnCommand { get; private set; }

        public Command LoadMoreCommand { get; private set; }

        public Command ContinueCommand { get; private set; }

        public Command ShowDetailsCommand { get; private set; }

        public AsyncCommand AddContactCommand { get; private set; }
        
        public AsyncCommand AddCompanyCommand { get; }

        #endregion
        
        #region OVERRIDES

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.CustomerPickerViewModel;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.SearchCompany;

        #endregion

        #region PROPERTIES

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public bool IsAddContactVisible
        {
            get => _isAddContactVisible;
            set => SetProperty(ref _isAddContactVisible, value);
        }
        
        public ObservableCollection<Filter> FiltersApplied
        {
            get => _filtersApplied;
            set => SetProperty(ref _filtersApplied, value);
        }

        /// <summary>
        /// False while no search has started (_dataSource is null), when offline, or after the
        /// source reports its end.
        /// </summary>
        public bool HasMore => ManagerService.NetworkAvailable && _dataSource?.IsEndReached == false;

        public int SelectedSearchMethod
        {
            get => _selectedSearchMethod;
            set
            {
                // A changed mode immediately re-runs the search with the current Filter text;
                // setting the same value does nothing.
                if (SetProperty(ref _selectedSearchMethod, value))
                {
                    OnPropertyChanged(nameof(IsGlobalSearch));
                    ExecuteSearchCommand(string.Empty);
                }
            }
        }

        /// <summary>
        /// Global mode is exactly method 1; GetSearchParams then uses country rules instead of the
        /// centre rules.
        /// </summary>
        public bool IsGlobalSearch => SelectedSearchMethod.Equals(1);

        public ObservableCollection<CustomerSearchListGroup> SearchResult
        {
            get => _searchResult;
            // The assignment is marshalled to the main thread, so the new value shows up only
            // after that dispatch. A changed list also clears the selection, since the old item
            // may no longer be shown.
            set => Device.BeginInvokeOnMainThread(() =>
            {
                if (SetProperty(ref _searchResult, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                    SelectedSearchResult = null;
                }
            });
        }

        public CustomerSearchResult SelectedSearchResult
        {
            get => _selectedSearchResult;
            // Runs on the main thread. Choosing the already selected item toggles it off:
            // selecting A then A again leaves null. The IsSelected flags are kept in step, and the
            // three selection-dependent commands re-evaluate.
            set => Device.BeginInvokeOnMainThread(() =>
            {
                if (_selectedSearchResult != null)
                {
                    _selectedSearchResult.IsSelected = false;
                }
                SetProperty(ref _selectedSearchResult, value == _selectedSearchResult ? null : value);
                if (_selectedSearchResult != null)
                {
                    _selectedSearchResult.IsSelected = true;
                }
                ContinueCommand.ChangeCanExecute();
                ShowDetailsCommand.ChangeCanExecute();
                AddContactCommand.ChangeCanExecute();
            });
        }

        /// <summary>
        /// True only when the user's authorized modules include the HasGlobalAccess id; a null
        /// module list counts as false.
        /// </summary>
        public bool IsBypassEnabled => ManagerService.User.AuthorizedModules?.Any(x => x.Id == HasGlobalAccess) == true;

        public bool IsCollectionEmpty => !SearchResult.Any();

        /// <summary>
        /// Created on first use. Besides selecting, it sends "UnfocusSearchBar" over
        /// MessagingCenter so the view can drop keyboard focus.
        /// </summary>
        public Command<CustomerSearchResult> ItemSelectedCommand => _itemSelectedCommand ?? (_itemSelectedCommand = new Command<CustomerSearchResult>((customer) =>
        {
            SelectedSearchResult = customer;
            MessagingCenter.Send<CustomerPickerViewModel>(this, "UnfocusSearchBar");
        }));

        /// <summary>
        /// Task of the initial LoadDataAsync started by the constructor.
        /// </summary>
        internal Task Initialized { get; set; }

        #endregion

        /// <summary>
        /// Clears the dialog's filters and applies without closing a dialog. A search runs only if
        /// the dialog's selection then differs from the applied option.
        /// </summary>
        public async Task OnRemoveFilterTapped()
        {
            _customerTypeFilter.RemoveFilters();
            await ExecuteApplyFilterCommand(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a new search from page one. It replaces the data source, fetches the first page,
        /// filters and groups it, and publishes the result.
        /// </summary>
        public async Task GroupAndFilterCustomers()
        {
            await SetIsBusy(true).ConfigureAwait(false);
            var localSearchResults = new List<CustomerSearchResult>();

            // The request delegate reads the current filter state on every page, so later LoadMore
            // calls use the latest Filter and option.
            _dataSource = new VirtualizedDataSource<CustomerSearchResult>(
                token => PrepareParamsAndSendRequest(token), 50);

            // A newly built source would normally not be at its end; the check mirrors LoadMore.
            if (!_dataSource.IsEndReached)
            {
                // ContinueWith runs even when the request fails. ValidateTaskException screens
                // faulted tasks, and an empty or null page leaves localSearchResults empty, which
                // yields an empty SearchResult.
                await _dataSource.GetMoreAsync().ContinueWith(task =>
                {
                    if (!ValidateTaskException(task) && (task?.Result?.Any() ?? false))
                    {
                        localSearchResults.AddRange(RemoveDuplicates(task.Result));
                    }
                }).ConfigureAwait(false);
            }

            var groupedCustomers = GroupResultsByCustomer(localSearchResults);

            // Replacing the collection, not mutating it, goes through the setter, which clears any
            // selection and raises IsCollectionEmpty.
            SearchResult = new ObservableCollection<CustomerSearchListGroup>(groupedCustomers);

            // The data source's end state is known only after the first fetch, so HasMore is
            // re-raised here.
            OnPropertyChanged(nameof(HasMore));

            SetIsBusy(false);
        }

        /// <summary>
        /// Stores the optional volume-sale id and follow-up page name before the page shows;
        /// missing keys keep earlier values.
        /// </summary>
        public override Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            if (navigationParameters.TryGetValue("volumeSaleServiceId", out string volumeSaleServiceId))
            {
                _volumeSaleServiceId = volumeSaleServiceId;
            }

            if (navigationParameters.TryGetValue("navigationParameter", out string navigationParameter))
            {
                _navigationParameter = navigationParameter;
            }

            return base.OnNavigatingToAsync(navigationParameters);
        }

        /// <summary>
        /// Reloads the cached search-company context on each arrival, and takes a passed navigation
        /// item for the follow-up pages that forward it.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            Context = await GetCachedContext(CategoryType.SearchCompany).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                NavigationItem = navigationItem;
            }

            // Re-evaluates the add-contact button once the page is shown again, e.g. after
            // returning from another page.
            AddContactCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Appends the next page. It flattens the shown groups back into a list, adds the new
        /// filtered results and regroups everything, so an account seen on page one can gain
        /// contacts from page two.
        /// </summary>
        private async Task LoadMore()
        {
            try
            {
                // Does nothing past the end. Busy is reset inside the continuation, so it only
                // runs when a fetch actually started.
                if (!_dataSource.IsEndReached)
                {
                    SetIsBusy(true);
                    await _dataSource.GetMoreAsync().ContinueWith(task =>
                    {
                        if (!ValidateTaskException(task) && (task?.Result?.Any() ?? false))
                        {
                            // Takes the real child rows of each group and skips placeholders,
                            // which GroupResultsByCustomer creates again when needed.
                            var searchResutls = SearchResult.SelectMany(group => group).Where(item => !item.IsPlaceholder).ToList();
                            // Group headers are not among their children, so each header item (an
                            // account, or a lone result) is added back so it survives regrouping.
                            searchResutls.AddRange(SearchResult.Select(group => group.Item));
                            foreach (var item in RemoveDuplicates(task.Result))
                            {
                                searchResutls.Add(item);
                            }
                            // The next page passes through RemoveDuplicates like the first page
                            // before it is appended.
                            SearchResult = new ObservableCollection<CustomerSearchListGroup>((GroupResultsByCustomer(searchResutls)));
                        }
                        SetIsBusy(false);
                    }).ConfigureAwait(false);
                }

                OnPropertyChanged(nameof(HasMore));
            }
            catch (Exception ex)
            {
                // Errors are only tracked; the list keeps whatever it showed before.
                Telemetry.TrackError(ex);
            }
        }

        /// <summary>
        /// Despite the name, it keeps only two kinds of result. The first is "Main" records that
        /// lack a "Titan/Company/RootCompanyID" external reference. The second is results whose
        /// contact memberships include an id equal to the current Filter text. A null input throws,
        /// and a null Filter disables the second case.
        /// </summary>
        private IEnumerable<CustomerSearchResult> RemoveDuplicates(IEnumerable<CustomerSearchResult> searchResults)
        {
            if (searchResults == null)
            {
                throw new System.ArgumentNullException(nameof(searchResults));
            }

            return searchResults.Where(x => (x.RecordType == "Main" 
                && x.AccountExternalReferences?.Any(z => z.SystemName.Equals("Titan/Company/RootCompanyID")) != true)
                || (x.ContactMemberships != null && Filter != null && x.ContactMemberships.Select(m => m.Id).Contains(Filter)));
        }

        /// <summary>
        /// Builds the rule set, attaches the paging token from the data source, and calls the
        /// search API.
        /// </summary>
        private async Task<IEnumerable<CustomerSearchResult>> PrepareParamsAndSendRequest(Continuation token)
        {
            var searchParams = await GetSearchParams().ConfigureAwait(false);
            searchParams.Token = token;
            // In account-number mode the typed text already goes into an AccountNumberRule, so the
            // free-text query is sent empty.
            if (_appliedFilterOption?.Item is CustomerTypeFilterOption customerTypeFilter
                && customerTypeFilter == CustomerTypeFilterOption.AccountNumber)
            {
                return await ManagerService.SearchCustomers(string.Empty, searchParams).ConfigureAwait(false);
            }
            return await ManagerService.SearchCustomers(Filter, searchParams).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a flat list into display groups keyed by AccountId. If a key's results include an
        /// account, they form one group headed by it, with its contacts as children. Otherwise each
        /// result becomes its own group with a placeholder child. Groups keep the GroupBy order of
        /// first appearance.
        /// </summary>
        private List<CustomerSearchListGroup> GroupResultsByCustomer(List<CustomerSearchResult> localSearchResults)
        {
            var customerSearchResultList = new List<CustomerSearchListGroup>();

            var customerGroup = localSearchResults.GroupBy(x => x.AccountId);

            foreach (var group in customerGroup)
            {
                var searchGroup = group.Select(x => x).ToList();
                // account is bound only when the group holds an AccountSearchResult; the block
                // below handles groups made only of contacts or other results.
                if (!(searchGroup.FirstOrDefault(x => x is AccountSearchResult) is AccountSearchResult account))
                {
                    foreach (var item in searchGroup)
                    {
                        var accountresult = new CustomerSearchListGroup()
                        {
                            Item = item,
                            Name = item.AccountName,
                            ShortName = item.AccountName?.ToCharArray().FirstOrDefault().ToString()
                        };
                        // The placeholder gives the group one row so it still shows; LoadMore
                        // removes it again when flattening.
                        accountresult.Add(new CustomerSearchResult() { IsPlaceholder = true, AccountName = item.AccountName, AccountId = item.AccountId });
                        customerSearchResultList.Add(accountresult);
                    }
                    continue;
                }

                var grouping = new CustomerSearchListGroup
                {
                    Item = account,
                    Name = account.AccountName,
                    ShortName = account.AccountName?.ToCharArray().FirstOrDefault().ToString()
                };

                // Only ContactSearchResult items are added as children; other non-account results
                // under the same key are dropped.
                foreach (var contact in searchGroup.OfType<ContactSearchResult>())
                {
                    grouping.AddContact(contact);
                }

                // An account with no contacts in the results still gets a row through a
                // placeholder.
                if (!grouping.Any())
                {
                    grouping.Add(new CustomerSearchResult() { IsPlaceholder = true, AccountId = account.AccountId, AccountName = account.AccountName });
                }

                customerSearchResultList.Add(grouping);
            }
            
            return customerSearchResultList;
        }

        /// <summary>
        /// Builds the rules as an AND of scope rules, fixed account-type and active-contact rules,
        /// and an optional rule from the applied customer-type option. It needs _selectedCenter in
        /// centre mode and the user's home centre address in restricted global mode.
        /// </summary>
        private async Task<CustomerSearchParams> GetSearchParams()
        {
            CustomerTypeFilterOption customerTypeFilter = CustomerTypeFilterOption.ContactAndAccount;

            var searchParams = new CustomerSearchParams();
            var rules = new List<IFilterRule>();
            // Global search limits results to the home centre's country unless the user holds the
            // bypass module; with it, no scope rule is added.
            if (IsGlobalSearch)
            {
                if (!IsBypassEnabled)
                {
                    rules.Add(new AccountCountryCodeRule(ManagerService.User.HomeCentre.Address.CountryIsoCode));
                }
            }
            else
            {
                rules.Add(new AccountHomeLocationRule(_selectedCenter.Id));
                rules.Add(new CorporateVentureIdRule(_selectedCenter.CorpVentureId));
            }

            // Added to every search, whatever the mode or option.
            rules.Add(new AccountTypeRule("1000"));
            rules.Add(new ContactIsActiveRule(true));

            var filter = new AndRule(rules.ToArray());

            // A null or non-customer-type option leaves the default ContactAndAccount behaviour,
            // which adds no extra rule.
            if (_appliedFilterOption?.Item is CustomerTypeFilterOption customerTypeOption)
            {
                customerTypeFilter = customerTypeOption;
                if (customerTypeFilter == CustomerTypeFilterOption.AccountNumber)
                {
                    filter.AddRule(new AccountNumberRule(Filter));
                }
                else if (customerTypeFilter != CustomerTypeFilterOption.ContactAndAccount)
                {
                    // Account and Contact options become a CustomerTypeRule built from the option
                    // item's string form.
                    filter.AddRule(new CustomerTypeRule(_appliedFilterOption.Item.ToString()));
                    // Contact searches are sorted by account name and then by the search-by field,
                    // both ascending; other options keep the service's default order.
                    if (customerTypeFilter == CustomerTypeFilterOption.Contact)
                    {
                        searchParams.OrderBy = new List<OrderItem>
                        {
                            new OrderItem { Field = Field.AccountName, IsAscending = true },
                            new OrderItem { Field = Field.SearchBy, IsAscending = true }
                        };
                    }
                }
            }

            searchParams.Filter = filter;

            return searchParams;
        }

        /// <summary>
        /// Picks the contact used with an account: the first active primary contact, else the first
        /// active invoice contact, else null. With no results but an account id, it first loads
        /// that account's records. Any exception also yields null.
        /// </summary>
        private async Task<ContactSearchResult> GetDefaultContact(IEnumerable<CustomerSearchResult> customerSearchResults, string accountId)
        {
            try
            {
                // Only looks up the account when no local results were given; passing both results
                // and an id uses the results.
                if (customerSearchResults == null && !string.IsNullOrEmpty(accountId))
                {
                    var searchParams = new CustomerSearchParams
                    {
                        Filter = new AccountIdRule(accountId)
                    };
                    customerSearchResults = await ManagerService.SearchCustomers(string.Empty, searchParams).ConfigureAwait(false);
                }

                var primaryContact = customerSearchResults?.OfType<ContactSearchResult>()
                    .FirstOrDefault(element => element.IsPrimaryContact && element.ContactIsActive);

                if (primaryContact != null)
                {
                    return primaryContact;
                }

                var invoiceContact = customerSearchResults?.OfType<ContactSearchResult>()
                    .FirstOrDefault(element => element.IsInvoiceContact && element.ContactIsActive);

                if (invoiceContact != null)
                {
                    return invoiceContact;
                }

                return null;
            }
            catch (Exception)
            {
                // A failed lookup ends the same way as no contact, so the caller shows the
                // no-default-contact message.
                return null;
            }
        }

        /// <summary>
        /// Picks the first recently selected centre, or the user's home centre when there is none,
        /// then runs the first search.
        /// </summary>
        private async Task LoadDataAsync()
        {
            var recent = await NavigationService.RetrieveRecentlySelectedItems<Location>(ContextType.Centre).ConfigureAwait(false);
            _selectedCenter = recent?.FirstOrDefault();
            if (_selectedCenter == null)
            {
                _selectedCenter = ManagerService.User.HomeCentre;
            }

            await AssignCustomerData().ConfigureAwait(false);
        }

        /// <summary>
        /// Confirms a choice. It saves an AccountContext for the customer, then routes by
        /// _navigationParameter or navigates back. Busy is cleared in the finally block on every
        /// path, including early returns. Errors are tracked, not shown.
        /// </summary>
        private async Task SelectCustomer(CustomerSearchResult selectedCustomer)
        {
            try
            {
                if (selectedCustomer != null)
                {
                    await SetIsBusy(true).ConfigureAwait(false);
                    // A blocked account always gets the warning. With a volume-sale id, selection
                    // stops here; otherwise it goes on, and several routes below send the user
                    // back to the category page.
                    if (selectedCustomer.AccountIsBlocked)
                    {
                        await ShowAccountIsBlockedMessage(_selectedCenter).ConfigureAwait(false);
                        if (!string.IsNullOrEmpty(_volumeSaleServiceId))
                        {
                            return;
                        }
                    }

                    if (selectedCustomer is AccountSearchResult account)
                    {
                        ContactSearchResult primaryContact;
                        // For Contact or ContactAndAccount searches the account's contacts are
                        // already loaded in its group. With no option or the Account option they
                        // are not, so they are fetched by account id.
                        if (_appliedFilterOption != null && (CustomerTypeFilterOption)_appliedFilterOption?.Item != CustomerTypeFilterOption.Account)
                        {
                            // First throws when no shown group has this account id; the exception
                            // is tracked by the catch and the selection ends.
                            var accountContacts = SearchResult?.First(x => x?.Item?.AccountId == account?.AccountId);
                            primaryContact = await GetDefaultContact(accountContacts, null).ConfigureAwait(false);
                        }
                        else
                        {
                            primaryContact = await GetDefaultContact(null, account.AccountId).ConfigureAwait(false);
                        }

                        // Without an active primary or invoice contact no context is saved and the
                        // user is told why.
                        if (primaryContact == null)
                        {
                            await DialogService.DisplayMessage(Translator.Translate("NoActiveDefaultContactTitle"),
                                string.Format(Translator.Translate("NoActiveDefaultContactMessage"), account.AccountName),
                                Translator.Translate("Ok")).ConfigureAwait(false);

                            return;
                        }

                        var context = new AccountContext(account, primaryContact);
                        await NavigationService.SaveViewContext(context, ContextType.Customer).ConfigureAwait(false);
                        TelemetryService.TrackActionEvent(new SelectCompanyTelemetryAction(account?.AccountId));
                    }
                    else if (selectedCustomer is ContactSearchResult contact && contact.ContactIsActive)
                    {
                        // A contact carries its account's fields, so an account record is rebuilt
                        // from them to pair with the contact.
                        var contactAccount = new AccountSearchResult
                        {
                            AccountEmails = selectedCustomer.AccountEmails,
                            AccountId = selectedCustomer.AccountId,
                            AccountHomeLocationNumber = selectedCustomer.AccountHomeLocationNumber,
                            AccountIsBlocked = selectedCustomer.AccountIsBlocked,
                            AccountName = selectedCustomer.AccountName
                        };

                        var context = new AccountContext(contactAccount, contact);
                        TelemetryService.TrackActionEvent(new SelectCompanyTelemetryAction(contactAccount?.AccountId));
                        await NavigationService.SaveViewContext(context, ContextType.Customer).ConfigureAwait(false);
                    }

                    // Each case replaces this page, or navigates, and returns; an unknown name
                    // falls through to navigating back.
                    if (!string.IsNullOrEmpty(_navigationParameter))
                    {
                        switch (_navigationParameter)
                        {
                            case nameof(BusinessLoungeBookingDetailsViewModel):
                                await NavigationService.ReplaceCurrentPageAsync<BusinessLoungeBookingDetailsViewModel>(null, true).ConfigureAwait(false);
                                return;
                            case nameof(Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel):
                                await NavigationService.ReplaceCurrentPageAsync<Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel>(null, true).ConfigureAwait(false);
                                return;
                            case nameof(Fenmetor.BribeTec.Client.Core.ViewModels.Billing.PreviousInvoicesViewModel):
                                await NavigationService.ReplaceCurrentPageAsync<Fenmetor.BribeTec.Client.Core.ViewModels.Billing.PreviousInvoicesViewModel>(null, true).ConfigureAwait(false);
                                return;
                            case nameof(Fenmetor.BribeTec.Client.Core.ViewModels.Documents.DocumentsAndEmailsViewModel):
                                await NavigationService.ReplaceCurrentPageAsync<Fenmetor.BribeTec.Client.Core.ViewModels.Documents.DocumentsAndEmailsViewModel>(null, true).ConfigureAwait(false);
                                return;
                            case nameof(ViewAllCompanyTicketsViewModel):
                                await NavigationService.ReplaceCurrentPageAsync<ViewAllCompanyTicketsViewModel>(null, true).ConfigureAwait(false);
                                return;
                            // In this and the similar cases below, a blocked account goes back to
                            // the category page instead of opening the target.
                            case nameof(SelectBillingItemViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }

                                await NavigationService.ReplaceCurrentPageAsync<SelectBillingItemViewModel>(null, true).ConfigureAwait(false);
                                return;
                            // Reads back the customer context just saved above, so the details
                            // page opens for the chosen account; tab index 1 selects its second
                            // tab.
                            case "Contacts":
                                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
                                NavigationParameters parameter = new NavigationParameters
                                {
                                    { "company", new AccountSearchResult(Context?.SelectedAccount) { CompanyDetailsTabIndex = 1 } }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<CustomerDetailsViewModel>(parameter, true).ConfigureAwait(false);
                                return;
                            case "CompanyDetails":
                                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
                                NavigationParameters parameters = new NavigationParameters
                                {
                                    { "company", new AccountSearchResult(Context?.SelectedAccount) }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<CustomerDetailsViewModel>(parameters, true).ConfigureAwait(false);
                                return;
                            // The stored NavigationItem is forwarded so the target page knows
                            // which item started the flow.
                            case nameof(NavigationItemViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                NavigationParameters navigationItemParameters = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<NavigationItemViewModel>(navigationItemParameters, true).ConfigureAwait(false);
                                return;
                            case nameof(Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectAgreementViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParameters = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectAgreementViewModel>(navigationParameters, false).ConfigureAwait(false);
                                return;
                            case nameof(BookingCorrectionViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParametersBookingCorrectionViewModel = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<Core.ViewModels.LogTask.Company.BookingCorrectionViewModel>(navigationParametersBookingCorrectionViewModel, false).ConfigureAwait(false);
                                return;
                            case nameof(NumberOfOccupantsViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParametersNumberOfOccupantsViewModel = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<NumberOfOccupantsViewModel>(navigationParametersNumberOfOccupantsViewModel, false).ConfigureAwait(false);
                                return;
                            case nameof(PaymentAllocationViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParametersPaymentAllocationViewModel = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<PaymentAllocationViewModel>(navigationParametersPaymentAllocationViewModel, false).ConfigureAwait(false);
                                return;
                            case nameof(RequestRetainerTransferViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParametersRequestRetainerTransferViewModel = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<RequestRetainerTransferViewModel>(navigationParametersRequestRetainerTransferViewModel, false).ConfigureAwait(false);
                                return;
                            case nameof(SetUpTaxExemptionsViewModel):
                                if (selectedCustomer.AccountIsBlocked)
                                {
                                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                                    return;
                                }
                                var navigationParametersSetUpTaxExemptionsViewModel = new NavigationParameters
                                {
                                    { "navigationItem", NavigationItem }
                                };
                                await NavigationService.ReplaceCurrentPageAsync<SetUpTaxExemptionsViewModel>(navigationParametersSetUpTaxExemptionsViewModel, false).ConfigureAwait(false);
                                return;
                            case nameof(CustomerBookingsViewModel):

                                // Loads the volume-sales business rules before opening bookings.
                                // If none come back an error is shown, but navigation still goes
                                // ahead.
                                await GetBusinessRulesAsync().ConfigureAwait(false);

                                var bookingsNavigationParameters = new NavigationParameters
                                {
                                    {"Category", Category},
                                    {"isVolumeSales", !string.IsNullOrEmpty(_volumeSaleServiceId)}
                                };
                                await NavigationService.NavigateAsync<CustomerBookingsViewModel>(bookingsNavigationParameters, false).ConfigureAwait(false);

                                return;

                            // Passes the parent of the current navigation item while clearing part
                            // of the stack.
                            case nameof(ConfirmationViewModel):
                                var confirmationPageNavigationParameters = new NavigationParameters
                                {
                                    {"Category", Category},
                                    {"navigationItem", NavigationItem?.Parent}
                                };
                                await NavigationService.NavigateWithClearingStackAsync<NavigationItemViewModel>(2, 0, confirmationPageNavigationParameters, true)
                                    .ConfigureAwait(false);

                                return;
                        }
                    }

                    // The default route: return to the caller and ask it to reload the section
                    // with the new customer.
                    var navigationParams = new NavigationParameters
                    {
                        {"shouldReloadSection", true},
                    };
                    await NavigationService.NavigateBackAsync(navigationParams, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every search path funnels through here into GroupAndFilterCustomers.
        /// </summary>
        private async Task AssignCustomerData()
        {
            await GroupAndFilterCustomers();
        }

        /// <summary>
        /// The text argument is only sent to telemetry; the query itself comes from the bound
        /// Filter property.
        /// </summary>
        private async Task ExecuteSearchCommand(string text)
        {
            // Refreshes the filter chips from the dialog before searching.
            FiltersApplied = new ObservableCollection<Filter>(_customerTypeFilter.GetFilters());

            await AssignCustomerData().ConfigureAwait(true);

            TelemetryService.TrackActionEvent(new SearchTextCompanyTelemetryAction(text));
        }

        /// <summary>
        /// Contacts open the contact details page; any other result, including placeholders, opens
        /// company details.
        /// </summary>
        private async Task ExecuteShowDetailsCommand()
        {
            if (SelectedSearchResult != null)
            {
                if (SelectedSearchResult is ContactSearchResult)
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        { "contact", SelectedSearchResult }
                    };
                    await NavigationService.NavigateAsync<ContactDetailsViewModel>(parameters, true).ConfigureAwait(false);
                }
                else
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        { "company", SelectedSearchResult }
                    };
                    await NavigationService.NavigateAsync<CustomerDetailsViewModel>(parameters, true).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs only with a selection (see its can-execute). The new contact is prefilled with the
        /// selected result's account id and home location.
        /// </summary>
        private async Task ExecuteAddContactCommand()
        {
            NavigationParameters parameters = new NavigationParameters
            {
                { "contact", new Contact { AccountId = SelectedSearchResult.AccountId, HomeLocationNumber = SelectedSearchResult.AccountHomeLocationNumber } }
            };
            await NavigationService.NavigateAsync<AddContactViewModel>(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens the add-company page with the current search text as the company name; busy is
        /// cleared even if navigation throws.
        /// </summary>
        private async Task ExecuteAddCompanyCommandAsync()
        {
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                var navigationParameteres = new NavigationParameters
                {
                    {"companyName", Filter }
                };

                await NavigationService.NavigateAsync<AddCompanyViewModel>(navigationParameteres);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Resets the dialog to the applied option first, so a choice made in an earlier dialog but
        /// never applied is not shown as current.
        /// </summary>
        private async Task ExecuteOpenFilterCommand()
        {
            _customerTypeFilter.SelectedOption = _appliedFilterOption;
            NavigationService.TryDisplayDialogWithContent<SelectorDialogViewModel>("thl-filter-fill", Translator.Translate("SearchOptions"), _customerTypeFilter);
        }

        /// <summary>
        /// Called with true from the dialog's apply button, which closes the dialog first, and with
        /// false when a filter chip is removed.
        /// </summary>
        private async Task ExecuteApplyFilterCommand(bool popDialog)
        {
            if (popDialog)
            {
                await NavigationService.PopDialog();
            }

            // Re-searches only for a non-null option that differs from the applied one; applying
            // the same option again does not search.
            if (_customerTypeFilter.SelectedOption != null && _appliedFilterOption != _customerTypeFilter.SelectedOption)
            {
                _appliedFilterOption = _customerTypeFilter.SelectedOption;

                ExecuteSearchCommand(string.Empty);
            }
        }

        /// <summary>
        /// Sets up the four customer-type options, with ContactAndAccount passed true, and takes
        /// the dialog's initial selection as the applied option.
        /// </summary>
        private void InitializeFilter()
        {
            var options = new List<Option>
            {
                new Option(CustomerTypeFilterOption.ContactAndAccount, "AccountAndContact", Translator.Translate("SearchForCompanyAndContact"), true),
                new Option(CustomerTypeFilterOption.Account, "Account", Translator.Translate("SearchForCompany")),
                new Option(CustomerTypeFilterOption.Contact, "Contact", Translator.Translate("SearchForContact")),
                new Option(CustomerTypeFilterOption.AccountNumber, "AccountNumber", Translator.Translate("SearchForAccountNumber")),
            };

            _customerTypeFilter = new SelectorDialogViewModel(options, TelemetryEventId.CustomerTypeFilter);
            // The dialog's apply button ignores the option argument and reads the dialog's
            // SelectedOption instead.
            _customerTypeFilter.ApplyCommand = new AsyncCommand<Option>(async (option) => await ExecuteApplyFilterCommand(true).ConfigureAwait(false));
            _appliedFilterOption = _customerTypeFilter.SelectedOption;
        }

        private async Task GetBusinessRulesAsync()
        {
            // Uses the context's location number when there is a context, otherwise the selected
            // result's home location; the rule set is requested under "servicevolumesales".
            var volumeSalesBusinessRules = await ManagerService.GetBusinessRule(Context?.LocationNumber ?? SelectedSearchResult.AccountHomeLocationNumber, SelectedSearchResult.AccountId, _volumeSaleServiceId, string.Empty, null, null, null, "servicevolumesales", null).ConfigureAwait(false);
            if (volumeSalesBusinessRules == null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return;
            }
            var productTypes = await ManagerService.GetProductTypes().ConfigureAwait(false);
            // The rules and product types become metadata that is stored in the billing metadata
            // service for the bookings page.
            var businessRules = BuildMetadata.CreateMetadata(volumeSalesBusinessRules, true, false, productTypes, 0);

            _breService.CreateMetadata(businessRules);
        }
    }
}
