/*
 * Presents one level of a navigation tree. A NavigationItem arrives either as a JSON string or as
 * an object in the navigation parameters. The page then lists the item's accessible children, or,
 * for a leaf, the INavigationItemDescriptor whose Id matches the item's NavigationId performs the
 * onward navigation. Picking a child goes through the same descriptor lookup, and the selection is
 * then reset to null. CurrentDescriptor is shared state: it is recomputed on arrival and on every
 * selection, and it supplies the telemetry root event id.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.Navigation
{
    public class NavigationItemViewModel : SubBaseViewModel, IPageLifeCycleEvents
    {
        /// <summary>
        /// Descriptors are matched by Id against an item's NavigationId, and they are also used to
        /// filter which children are shown.
        /// </summary>
        private readonly IEnumerable<INavigationItemDescriptor> _navigationItemDescriptors;
        private bool _shouldDisplayTitleAndDescription;
        private NavigationItem _selectedItem;
        private INavigationItemDescriptor _currentDescriptor;

        public NavigationItemViewModel(IBaseServiceProvider baseServiceProvider, IEnumerable<INavigationItemDescriptor> navigationItemDescriptors, IFormatSourceFactory formatSourceFactory) : base(baseServiceProvider)
        {
            Children = new ObservableRangeCollection<NavigationItem>();
            _navigationItemDescriptors = navigationItemDescriptors;
        }

        public override TelemetryEventId TelemetryEventId => new TelemetryEventId();
        /// <summary>
        /// Falls back to a default id while no descriptor has matched.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => _currentDescriptor?.TelemetryRootEventId ?? new TelemetryRootEventId();

        public bool ShouldDisplayTitleAndDescription
        {
            get => _shouldDisplayTitleAndDescription;
            set => SetProperty(ref _shouldDisplayTitleAndDescription, value);
        }

        public NavigationItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // The task is not awaited, so the setter returns before navigation completes.
                NavigateToSelectedItem().ConfigureAwait(false);
            }
        }

        public ObservableRangeCollection<NavigationItem> Children { get; set; }

        protected INavigationItemDescriptor CurrentDescriptor
        {
            get => _currentDescriptor;
            set => SetProperty(ref _currentDescriptor, value);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // String form: the item is deserialized from JSON before the descriptor lookup and
            // display.
            if (navigationParameters.TryGetValue<string>("navigationParameter", out var item))
            {
                var navigationItemFromParameter = JsonConvert.DeserializeObject<NavigationItem>(item);
                CurrentDescriptor = _navigationItemDescriptors?.FirstOrDefault(k => k.Id == navigationItemFromParameter?.NavigationId);
                Initialize(navigationItemFromParameter);
            }

            if (navigationParameters.TryGetValue<NavigationItem>("navigationItem", out var navigationItem))
            {
                NavigationItem = navigationItem;
                CurrentDescriptor = _navigationItemDescriptors?.FirstOrDefault(k => k.Id == NavigationItem?.NavigationId);
                // A leaf with a known descriptor navigates straight on without showing this page's
                // list. For example, an item with zero children goes to NavigateOnItemSelected,
                // while an item with three children is passed to Initialize to list them.
                if (NavigationItem?.Children?.Any() != true && CurrentDescriptor is not null)
                {
                    await CurrentDescriptor.NavigateOnItemSelected(NavigationItem).ConfigureAwait(false);
                }
                else
                    Initialize(NavigationItem);
            }
            // Recomputed after both branches so it matches NavigationItem as it was finally set;
            // if neither key was present, the NavigationItem already held is used.
            CurrentDescriptor = _navigationItemDescriptors?.FirstOrDefault(k => k.Id == NavigationItem?.NavigationId);
        }

        async void IPageLifeCycleEvents.OnAppearing()
        {
            // Only Lead and Centre reload the cached context; with no NavigationItem,
            // default(CategoryType) is passed.
            if (Category is CategoryType.Lead or CategoryType.Centre)
            {
                Context = await GetCachedContext(NavigationItem?.Category ?? default(CategoryType)).ConfigureAwait(false);
            }
            // Clears any selection when the page reappears; the setter's call to
            // NavigateToSelectedItem returns at its null check.
            SelectedItem = null;
        }

        void IPageLifeCycleEvents.OnDisappearing()
        {
        }

        private void Initialize(NavigationItem item)
        {
            Title = item?.Title;
            NavigationItem = item;

            // Title and description are shown by default and hidden once children are listed.
            ShouldDisplayTitleAndDescription = true;

            if (item?.Children?.Any() == true)
            {
                // Only children that the filter accepts against the descriptors are displayed;
                // ReplaceRange swaps the whole list contents.
                var displayItems = AuthenticationHelper.FilterAccessibleItems(item.Children, _navigationItemDescriptors); 
                Children.ReplaceRange(displayItems);
                ShouldDisplayTitleAndDescription = false;
            }
        }

        private async Task NavigateToSelectedItem()
        {
            // This guard also ends the re-entry caused by the reset at the end of this method.
            if (_selectedItem == null)
                return;

            CurrentDescriptor = _navigationItemDescriptors.FirstOrDefault(k => k.Id == _selectedItem?.NavigationId);
            // A disabled item shows a coming-soon toast and never navigates, even when a
            // descriptor matches.
            if (!_selectedItem.IsEnabled)
            {
                ToastService.Toast(Translator.Translate("NotAvailableLabel"), Translator.Translate("ComingSoonMessage"));
            }
            else if(CurrentDescriptor != null)
            {
                await CurrentDescriptor.NavigateOnItemSelected(_selectedItem).ConfigureAwait(false);
            }
            // Resetting re-enters the setter, which calls this method again; that call returns at
            // the null check.
            SelectedItem = null;
        }
    }
}
