/*
 * Shows the navigation items of one category and opens the page for the item the user taps. Items
 * are loaded from the data store under the category name and filtered to those the injected
 * descriptors allow. They go into an observable collection whose changes drive IsCollectionEmpty.
 * Tapping sets SelectedItem, which finds the descriptor matching the item's navigation id, lets it
 * navigate, and then resets the selection. Loading is triggered by navigation parameters and
 * guarded by the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Data;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Navigation
{
    public class CategoryViewModel : SubBaseViewModel, IPageLifeCycleEvents
    {
        readonly IEnumerable<INavigationItemDescriptor> _navigationItemDescriptors;
        NavigationItem _selectedItem;
        INavigationItemDescriptor _currentDescriptor;
        bool _categorySet;
        bool _hasSearch;

        public CategoryViewModel(IBaseServiceProvider baseServiceProvider, IEnumerable<INavigationItemDescriptor> navigationItemDescriptors)
            : base(baseServiceProvider)
        {
            if (Items is null)
            {
                // Subscribing here keeps IsCollectionEmpty announced whenever items are cleared or
                // replaced.
                Items = new ObservableRangeCollection<NavigationItem>();
                Items.CollectionChanged += ItemsCollectionChanged;
            }

            _navigationItemDescriptors = navigationItemDescriptors;

            // The command can run only while the view model is not busy.
            LoadItemsCommand = new AsyncCommand(ExecuteLoadItemsCommandAsync, () => !IsBusy);
        }

        /// <inheritdoc/>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        /// <inheritdoc/>
        public override TelemetryRootEventId TelemetryRootEventId => _currentDescriptor?.TelemetryRootEventId ?? TelemetryRootEventId.Dashboard;

        public bool IsCollectionEmpty => Items.Count <= 0;

        public ObservableRangeCollection<NavigationItem> Items { get; set; }

        public AsyncCommand LoadItemsCommand { get; set; }

        public bool HasSearch
        {
            get => _hasSearch;
            set => SetProperty(ref _hasSearch, value);
        }

        public NavigationItem SelectedItem
        {
            get => _selectedItem;

            set
            {
                SetProperty(ref _selectedItem, value);
                // Navigation starts without being awaited and ends by assigning null back through
                // this setter. That null call returns at once, so each tap is handled once.
                _ = NavigateToSelectedItemAsync().ConfigureAwait(false);
            }
        }

        public string SearchText { get; set; }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // A Category parameter marks the category as known, which OnAppearing relies on, and
            // loads the items with the title taken from Category.
            if (navigationParameters.ContainsKey("Category"))
            {
                _categorySet = true;
                await InitializeAsync().ConfigureAwait(false);
            }

            // A true shouldReloadSection reloads the items, a second time if Category was also
            // passed. The value must be a bool or the cast throws.
            if (navigationParameters.ContainsKey("shouldReloadSection") && (bool)navigationParameters["shouldReloadSection"])
            {
                await ExecuteLoadItemsCommandAsync().ConfigureAwait(false);
            }
        }

        async void IPageLifeCycleEvents.OnAppearing()
        {
            if (_categorySet)
            {
                // Only the Centre and Company categories show search and load their cached
                // context.
                if (Category == CategoryType.Centre || Category == CategoryType.Company)
                {
                    HasSearch = true;
                    Context = await GetCachedContext(Category).ConfigureAwait(false);
                }
            }

            // Cleared on every appearance so no row stays selected after returning to the page.
            SelectedItem = null;
        }

        void IPageLifeCycleEvents.OnDisappearing()
        {
        }

        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnPropertyChanged(nameof(IsCollectionEmpty));
        
        async Task InitializeAsync()
        {
            Title = Category.ToString();
            await ExecuteLoadItemsCommandAsync().ConfigureAwait(false);
        }

        async Task NavigateToSelectedItemAsync()
        {
            if (_selectedItem == null)
            {
                return;
            }

            // Disabled items only show a coming-soon toast and never reach a descriptor.
            if (!_selectedItem.IsEnabled)
            {
                await ToastService.Toast(Translator.Translate("NotAvailableLabel"), Translator.Translate("ComingSoonMessage"))
                    .ConfigureAwait(false);
            }
            else
            {
                if (_navigationItemDescriptors.GetEnumerator() != null)
                {
                    // Picks the descriptor whose Id equals the item's NavigationId. If none
                    // matches, nothing navigates and the telemetry root falls back to Dashboard.
                    _currentDescriptor = _navigationItemDescriptors.FirstOrDefault(k => k.Id == _selectedItem?.NavigationId);
                }

                if (_currentDescriptor != null)
                {
                    await _currentDescriptor.NavigateOnItemSelected(_selectedItem)
                        .ConfigureAwait(false);
                }
            }

            SelectedItem = null;
        }

        async Task ExecuteLoadItemsCommandAsync()
        {
            // While a load is in progress, further calls return without doing anything.
            if (IsBusy)
            {
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);

            try
            {
                // The loading runs on the main thread and is awaited, so the busy flag stays
                // set until the items arrive and an error inside it is caught below.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    Items.Clear();
                    var items = await DataStore.GetItemsAsync(Category.ToString())
                        .ConfigureAwait(true);

                    // Only items the descriptors permit are kept.
                    var filteredItems = AuthenticationHelper.FilterAccessibleItems(items, _navigationItemDescriptors);

                    Items.ReplaceRange(filteredItems);
                }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Any failure, including one from the data store, is reported as a translated
                // alert sent under the "message" key instead of being rethrown.
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = Translator.Translate("ErrorLabel"),
                    Message = Translator.Translate("UnableToLoadItemsMessage"),
                    Cancel = Translator.Translate("Ok")
                },
                    "message");
            }
            finally
            {
                // Runs after success or failure so the command can execute again.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
