/*
 * Turns an app link into navigation: the link's host names a navigation category, and its last
 * path segment names an item title. The items from the navigation store, plus the children of
 * top-level items, are searched for an enabled item that matches both. The descriptor whose Id
 * equals that item's NavigationId is then asked to replace the detail page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class AppLinksService : IAppLinksService
    {
        private readonly INavigationStore _navigationStore;
        private readonly INavigationService _navigationService;

        private NavigationItemViewModel _navigationItemViewModel;
        private readonly System.Collections.Generic.IEnumerable<INavigationItemDescriptor> _navigationItemDescriptors;

        public AppLinksService(INavigationStore navigationStore, INavigationService navigationService, System.Collections.Generic.IEnumerable<INavigationItemDescriptor> navigationItemDescriptors)
        {
            _navigationStore = navigationStore;
            _navigationService = navigationService;
            _navigationItemDescriptors = navigationItemDescriptors;
        }

        public async Task HandleAppLink(Uri link)
        {
            var category = link?.Host;
            var lastSegment = link?.Segments?.Last();
            lastSegment = lastSegment.Replace("%20", " ");

            var allItems = await _navigationStore.GetItemsAsync().ConfigureAwait(false);
            // ToList builds a new list, so adding children below leaves the store's collection as
            // it was; only one level of children is added, and grandchildren are not searched.
            var groupItems = allItems.ToList();
            var parentItems = allItems.Where(x => x.Children.Any());

            foreach (var item in parentItems)
            {
                groupItems.AddRange(item.Children);
            }

            // Title and category compare without regard to case, and the first enabled match in
            // list order wins, so a top-level item beats a child with the same title and category.
            var navigationItem = groupItems.FirstOrDefault(x => 
                x.Title.Equals(lastSegment, StringComparison.OrdinalIgnoreCase) &&
                x.Category.ToString().Equals(category, StringComparison.OrdinalIgnoreCase) &&
                x.IsEnabled);

            if (navigationItem == null)
            {
                return;
            }

            if (_navigationItemViewModel == null)
            {
                using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
                {
                    _navigationItemViewModel = lifetimeScope.Resolve<NavigationItemViewModel>();
                }
            }

            var descriptor = _navigationItemDescriptors.FirstOrDefault(x => x.Id == navigationItem?.NavigationId);
            await descriptor.ReplaceDetailPageOnItemSelected().ConfigureAwait(false);
        }
    }
}
