/*
 * Backs a country-code popup. It loads the country list once when constructed, lets the user
 * filter it, and closes the popup when a country is chosen. Loading runs from the constructor and
 * is exposed through Initialized. The fetched countries are sorted, given flag image paths, and
 * stored on the main thread. Typing into Filter starts a 500 ms wait, and FilteredCountryItems is
 * raised only if the text has not changed by then. The filtered list is rebuilt from CountryItems
 * on each read.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class CountryCodeViewModel : BaseViewModel
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(Country), typeof(CountryCodeViewModel), null, BindingMode.TwoWay);
        public static readonly BindableProperty CountryItemsProperty = BindableProperty.Create("CountryItems", typeof(List<Country>), typeof(CountryCodeViewModel), null, BindingMode.TwoWay);

        /// <summary>
        /// Debounce delay in milliseconds used by DelayedSearch.
        /// </summary>
        private const int FilterWaitPeriod = 500;

        private Country _selectedItem;
        private ObservableCollection<Country> _countryItems;
        private string _filter;

        public CountryCodeViewModel(INavigationService navigationService,
                                    INavigationStore navigationStore,
                                    IApiService manager,
                                    IToastMessageHelper toastNessageHelper,
                                    ITelemetryService telemetryService,
                                    IDialogService dialogService)
            : base(navigationService, navigationStore, manager, toastNessageHelper, null, telemetryService, dialogService)
        {
            Title = "Country Code";
            CloseCommand = new Command(() => ClosePopUp());
            SelectCommand = new Command(parameter => SelectItem(parameter));
            // Loading starts here, so callers can await Initialized to know when CountryItems has
            // been filled.
            Initialized = LoadCountryItemsAsync();
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ScreenMainPage;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BeforeLogInEventId;

        public void SelectItem(object parameter)
        {
            SelectedItem = parameter as Country;
            // Choosing a country stores it and then pops the top popup.
            ClosePopUp();
        }
        public Task Initialized { get; }

        public static void ChangeSelectedCountry(object item)
        {
            ClosePopUp();
        }

        public ICommand CloseCommand { get; set; }

        public ICommand SelectCommand { get; set; }

        public static void ClosePopUp()
        {
            // Pops the top popup from Rg.Plugins.Popup with animation.
            PopupNavigation.PopAsync(true);
        }

        public ObservableCollection<Country> CountryItems
        {
            get => _countryItems;
            set
            {
                SetProperty(ref _countryItems, value);
                // The filtered view is derived from this collection, so it is refreshed with it.
                OnPropertyChanged("FilteredCountryItems");
            }
        }

        public ObservableCollection<Country> FilteredCountryItems
        {
            get => FilterCountryItems(_countryItems);
        }

        public string Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
                // Each keystroke starts its own delayed check, and only the last one in a pause
                // refreshes the list.
                DelayedSearch();
            }
        }

        public Country SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        private async Task LoadCountryItemsAsync()
        {
            Func<Task<IEnumerable<Country>>, Task> updateTask = task =>
            {
                // Results are applied only when ValidateTaskException returns false; otherwise the
                // continuation completes without changing CountryItems.
                if (!ValidateTaskException(task))
                {
                    return UpdateData(task.Result);
                }
                return Task.CompletedTask;
            };

            await ManagerService.GetCountries().ContinueWith(updateTask).Unwrap().ConfigureAwait(false);
        }

        private Task<ObservableCollection<Country>> UpdateData(IEnumerable<Country> countries)
        {
            if (countries != null && countries.Any())
            {
                // Sorting by name decides the order the list is shown in.
                countries = countries.OrderBy(s => s.Name);
                foreach (var country in countries)
                {
                    // Each image path is built from the upper-cased two-letter ISO code, e.g. "se"
                    // becomes "Countries/SE.png".
                    country.ImageName = $"Countries/{country.CountryIsoCode2.ToUpperInvariant()}.png";
                }
                // The country whose path comes out as "Countries/DO.png" is pointed at
                // "Countries/DOM.png" instead.
                var dom = countries.FirstOrDefault(x => x.ImageName.Equals("Countries/DO.png"));
                if (dom != null)
                {
                    dom.ImageName = $"Countries/DOM.png";
                }
            }

            TaskCompletionSource<ObservableCollection<Country>> taskComplitionSource = new TaskCompletionSource<ObservableCollection<Country>>();
            // CountryItems is bound to the UI, so it is assigned on the main thread. The returned
            // task completes only after that assignment.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Empty input, or a null list from the service, gives an empty collection.
                CountryItems = new ObservableCollection<Country>(countries ?? Enumerable.Empty<Country>());
                taskComplitionSource.SetResult(CountryItems);
            });

            return taskComplitionSource.Task;
        }

        private async Task DelayedSearch()
        {
            var filterBefore = Filter;

            await Task.Delay(FilterWaitPeriod).ConfigureAwait(false);
            // Example: typing "sw" then "swe" within 500 ms. The first check sees "swe" and does
            // nothing, and the second one refreshes the list.
            if (filterBefore == Filter)
            {
                OnPropertyChanged("FilteredCountryItems");
            }
        }

        private ObservableCollection<Country> FilterCountryItems(ObservableCollection<Country> countryItems)
        {
            // Before loading finishes there is no source, so the filtered list is null rather than
            // empty.
            if (countryItems == null)
                return null;

            // Matching is a case-insensitive substring test on either the name or the dialing
            // code. A blank filter returns every country.
            List<Country> returnValue = !string.IsNullOrWhiteSpace(_filter) ? countryItems.Where(x => x.Name.ToLowerInvariant().Contains(Filter.ToLowerInvariant()) || x.DialingCode.ToLowerInvariant().Contains(Filter.ToLowerInvariant())).ToList() : countryItems.ToList();
            return new ObservableCollection<Country>(returnValue);
        }
    }
}
