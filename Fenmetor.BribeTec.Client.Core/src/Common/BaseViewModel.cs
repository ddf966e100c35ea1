/*
 * Gives page view models shared services, state and lifecycle handling. It keeps the injected
 * navigation, API, toast, dialog, translator and telemetry services, and exposes busy, blocked,
 * network and title state with change notification. Its picker commands open the centre or
 * customer picker according to the category. OnAppearing reads network availability and subscribes
 * to network messages, and OnDisappearing removes that subscription, so the two are called as a
 * pair. On navigating to a page it takes the category from the parameters and picks a centre.
 * GetCachedContext builds the header context and falls back to the user's home centre, loading and
 * saving that centre when needed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.CustomControls;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Common
{
    public abstract class BaseViewModel : ObservableObject,
         IViewModel, IDisposableExtended, IDisposable, IPageLifeCycleEvents,
         IOnNavigatingToAwareAsync, IOnNavigatedToAwareAsync, IOnNavigatedFromAwareAsync,
         IToolbarSafeAreaAware
    {
        private CategoryType _category;
        private ICommand _searchCommand;
        private ContextNavigationItem _context;

        /// <summary>
        /// Null until a network value arrives; the property getter reports null as true.
        /// </summary>
        private bool? _networkConnectionEnabled;
        private bool _isBlocked;
        private NavigationItem _navigationItem;
        private Location _selectedCentreLocation;

        private bool _isBusy = false;
        /// <summary>
        /// Latches true once IsBusy goes from true to false; only the public setter clears it
        /// again.
        /// </summary>
        private bool _wasBusy = false;
        private bool _isDisabled = false;
        private string _title = string.Empty;

        public BaseViewModel(INavigationService navigationService,
                             INavigationStore navigationStore,
                             IApiService managerService,
                             IToastMessageHelper toastMessageHelper,
                             ITranslator translator,
                             ITelemetryService telemetryService,
                             IDialogService dialogService)
        {
            // Without a navigation service or store, the constructor returns before assigning
            // anything, so every service property and both picker commands stay null.
            if (navigationService is null || navigationStore is null)
            {
                return;
            }

            NavigationService = navigationService;
            DataStore = navigationStore;
            ManagerService = managerService;
            ToastService = toastMessageHelper;
            DialogService = dialogService;
            Translator = translator;
            TelemetryService = telemetryService;

            // The category is read when the command runs, not here: the navigation item's category
            // wins when one is set, otherwise Category is used.
            PickerCommand = new Command(async () => await NavigateAsyncToPickerView(NavigationItem?.Category ?? Category).ConfigureAwait(false));
            // The command parameter is ignored; this command always opens the customer picker.
            CustomerPickerCommand = new Command(async (account) => await NavigateAsyncToCustomerPickerView().ConfigureAwait(false));
        }

        public abstract TelemetryEventId TelemetryEventId { get; }

        public abstract TelemetryRootEventId TelemetryRootEventId { get; }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public CategoryType Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public ICommand PickerCommand { get; }

        public ICommand CustomerPickerCommand { get; }

        public ICommand CentrePickerCommand { get; }

        public ICommand SearchCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                _searchCommand = _searchCommand ?? new Command(async () => await ExecuteSearchCommand().ConfigureAwait(false));
                return _searchCommand;
            }
        }

        public double? SafeAreaBottomHeight
        {
            get
            {
                // Only iOS with an IosSafeAreaMargin resource yields a value, the bottom inset of
                // that margin; every other case returns null.
                if (Device.RuntimePlatform.Equals("iOS") && Xamarin.Forms.Application.Current.Resources.ContainsKey("IosSafeAreaMargin"))
                {
                    var safeAreaMargin = (Thickness)Xamarin.Forms.Application.Current.Resources["IosSafeAreaMargin"];
                    return safeAreaMargin.Bottom;
                }

                return null;
            }
        }


        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Example: false, then true, then false sets WasBusy at the second change; later
                // toggles leave it true.
                if (!WasBusy && _isBusy && !value)
                {
                    WasBusy = true;
                }
                // SetProperty returns false when the value is unchanged; notifying anyway makes
                // bindings refresh even when the same value is set again.
                if (!SetProperty(ref _isBusy, value))
                {
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool WasBusy
        {
            get => _wasBusy;
            set => SetProperty(ref _wasBusy, value);
        }

        public bool IsBlocked
        {
            get => _isBlocked;
            set => SetProperty(ref _isBlocked, value);
        }

        public bool? NetworkConnectionEnabled
        {
            get => _networkConnectionEnabled ?? true;
            set => SetProperty(ref _networkConnectionEnabled, value);
        }

        public bool IsDisabled
        {
            get => _isDisabled;
            set => SetProperty(ref _isDisabled, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public NavigationItem NavigationItem
        {
            get => _navigationItem;
            set
            {
                // Writes the backing field directly, so Category raises no change notification
                // here; value must not be null because its Category is read first.
                _category = value.Category;
                SetProperty(ref _navigationItem, value);
            }
        }

        public ContextNavigationItem Context
        {
            get => _context;
            set
            {
                SetProperty(ref _context, value);
                // HasCustomerContext depends on Context, so its notification is raised whenever
                // Context is set.
                OnPropertyChanged(nameof(HasCustomerContext));
            }
        }

        public virtual Location SelectedCentreLocation
        {
            get => _selectedCentreLocation;
            set => SetProperty(ref _selectedCentreLocation, value);
        }

        /// <summary>
        /// True only when a context exists and the category is Customer or Company.
        /// </summary>
        public bool HasCustomerContext=> (Context is object && (Category == CategoryType.Customer || Category == CategoryType.Company));
        protected ITranslator Translator { get; }
        protected INavigationStore DataStore { get; }
        protected INavigationService NavigationService { get; }
        protected IDialogService DialogService { get; }
        protected ITelemetryService TelemetryService { get; }
        protected IApiService ManagerService { get; }
        protected IToastMessageHelper ToastService { get; }


        public virtual void OnAppearing()
        {
            // The designer gets no network wiring.
            if(Xamarin.Forms.DesignMode.IsDesignModeEnabled)
            {
                return;
            }

            // The first read runs on the main thread; with no API service a connection is assumed.
            Device.BeginInvokeOnMainThread(
                () => NetworkConnectionEnabled = ManagerService?.NetworkAvailable ?? true);
            // Handles bool messages sent by Manager and applies only a changed value.
            MessagingCenter.Subscribe<Manager, bool>(this, "NetworkConnectionEnabled", (sender, args) =>
            {
                if (NetworkConnectionEnabled != args)
                {
                    NetworkConnectionEnabled = args;
                }
            });
        }

        public void OnDisappearing()
        {
            // Removes the network subscription made in OnAppearing.
            MessagingCenter.Unsubscribe<Manager, bool>(this, "NetworkConnectionEnabled");
        }


        /// <summary>
        /// Answers true by default; overrides supply their own result.
        /// </summary>
        public virtual Task<bool> OnNavigatingAway()
            => Task.FromResult(true);

        public virtual async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // A Category parameter, when present, replaces the current category.
            if (navigationParameters.TryGetValue("Category", out CategoryType category))
            {
                Category = category;
            }

            var selectedCentre = await NavigationService.GetViewContext<Location>(ContextType.Centre).ConfigureAwait(false);
            // A saved centre view context wins; otherwise the user's home centre is used, or null
            // when there is no API service or user.
            SelectedCentreLocation = selectedCentre ?? ManagerService?.User?.HomeCentre;
        }


        public virtual async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
        }

        public virtual async Task OnNavigatedFromAsync(INavigationParameters navigationParameters)
        {
        }


        public virtual void Dispose()
        {
            // Only sets the flag, and only once; it releases nothing itself.
            if (!IsDisposed)
            {
                IsDisposed = true;
            }
        }

        protected virtual Task SetIsBusy(bool busy)
        {
            // When no change is requested, a completed task is returned and the UI thread is not
            // touched.
            if (busy == IsBusy)
            {
                return Task.FromResult(false);
            }

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            // The returned task completes only after IsBusy has been set on the main thread, so
            // awaiting it puts later work after the update.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    IsBusy = busy;
                    tcs.SetResult(true);
                });

            return tcs.Task;
        }

        /// <summary>
        /// Builds the header context for a category. Company reads the same context as Customer;
        /// categories other than Centre, Customer and Company get an empty item.
        /// </summary>
        protected async Task<ContextNavigationItem> GetCachedContext(CategoryType categoryType)
        {
            IContextObject contextObject = null;

            // Starts empty, so an unmatched category or a missing context returns a blank item
            // rather than null.
            ContextNavigationItem context = new ContextNavigationItem();
            if (categoryType == CategoryType.Centre)
            {
                 contextObject = await NavigationService.GetViewContext<Location>(ContextType.Centre).ConfigureAwait(false);
            }
            else if (categoryType == CategoryType.Customer || categoryType == CategoryType.Company)
            {
                 contextObject = await NavigationService.GetViewContext<AccountContext>(ContextType.Customer).ConfigureAwait(false);
                // AssociatedContact and SelectedAccount are copied only when the context really is
                // an AccountContext.
                var accountContextObject = contextObject as AccountContext;
                if (accountContextObject is object)
                {
                    context.AssociatedContact = accountContextObject.AssociatedContact;
                    context.SelectedAccount = accountContextObject.SelectedAccount;
                }
            }

            // These header fields come from whichever context was found, centre or account.
            if (contextObject is object)
            {
                context.Title = contextObject.Name;
                context.LocationNumber = contextObject.LocationNumber;
                context.Description = contextObject.FormattedDescription;
                context.CountryDescription = contextObject.CountryName;
            }
            else if (ManagerService?.User is object && categoryType == CategoryType.Centre)
            {
                // GetCentreLocationAndCurrency swallows failures, so HomeCentre can still be null
                // afterwards; the next check handles that case.
                if (ManagerService.User.HomeCentre == null)
                {
                    // Get centre and currency
                    await GetCentreLocationAndCurrency().ConfigureAwait(false);
                }
                if (ManagerService.User.HomeCentre is object)
                {
                    if(string.IsNullOrEmpty(ManagerService.User.HomeCentre.CountryName))
                    {
                        // A missing country name is filled from the user's country before the
                        // centre is saved.
                        ManagerService.User.HomeCentre.CountryName = ManagerService.User.Country?.Name;
                    }
                    await ManagerService.SaveCentreWithOpsCentres(ManagerService.User.HomeCentre).ConfigureAwait(false);
                    // Stored under ContextType.Centre, the same context the Centre branch reads
                    // first.
                    await NavigationService.SaveViewContext(ManagerService.User.HomeCentre, ContextType.Centre).ConfigureAwait(true);
                    context.Title = ManagerService.User.HomeCentre.Name;
                    context.Description = ManagerService.User.HomeCentre.FormattedDescription;
                }
                
                // Set even when HomeCentre is still null, so the header then has an id, a country
                // and an icon but no title.
                context.LocationNumber = ManagerService.User.HomeCenterId;
                context.CountryDescription = ManagerService.User.Country?.Name;
                context.Icon = "thl-apartment";
            }

            return context;
        }

        protected async Task ShowAccountIsBlockedMessage(Location selectedCenter)
        {
            // Example: a centre that has a PSP and SOA enabled gets the
            // AccountBlockedHasPspAndSoaEnabled text, and lacking either gives AccountBlocked;
            // selectedCenter and its Options must not be null.
            var accountBlockedMessage = !selectedCenter.HasPsp || !selectedCenter.Options.IsSoaEnabled
                ? Translator.Translate("AccountBlocked")
                : Translator.Translate("AccountBlockedHasPspAndSoaEnabled");
            await DialogService.DisplayMessage(Translator.Translate("AccountBlockedTitle"), accountBlockedMessage, Translator.Translate("Ok")).ConfigureAwait(false);
        }

        protected bool ValidateTaskException(Task promise)
        {
            if (promise.IsFaulted)
            {
            }

            return promise.IsFaulted;
        }

        private async Task NavigateAsyncToPickerView(CategoryType category)
        {
            // Categories other than Centre and Customer (Company is the customer) do not navigate.
            if (category == CategoryType.Centre)
            {
                await NavigationService.NavigateAsync<CentrePickerViewModel>().ConfigureAwait(false);
            }
            else if (category == CategoryType.Customer || category == CategoryType.Company)
            {
                await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
            }
        }

        private async Task NavigateAsyncToCustomerPickerView()
        {
            await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
        }


        private async Task ExecuteSearchCommand()
        {

            ToastService.Toast("Not available", "This module is not available.");
        }

        private async Task GetCentreLocationAndCurrency()
        {
            try
            {
                // Any exception is tracked and swallowed: a failed location fetch leaves
                // HomeCentre unchanged, and a failed currency fetch leaves it set but without a
                // currency.
                ManagerService.User.HomeCentre = await ManagerService.GetCentreLocation(ManagerService.User.HomeCenterId).ConfigureAwait(false);
                if (ManagerService.User.HomeCentre is object)
                {
                    ManagerService.User.HomeCentre.Currency = await ManagerService.GetCurrencyById(ManagerService.User.HomeCentre?.CurrencyId).ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            
        }
    }
}
