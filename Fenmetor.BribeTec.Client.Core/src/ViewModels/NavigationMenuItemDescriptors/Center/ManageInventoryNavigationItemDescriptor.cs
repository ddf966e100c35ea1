/*
 * Opens ManageInventoryViewModel with the selected item under the "navigationItem" key. Unlike
 * most descriptors here, it calls the NavigateAsync overload that takes two extra boolean
 * arguments, passing false for both. The entry reports TelemetryRootEventId.None.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class ManageInventoryNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ManageInventoryNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 800 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 800;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The type is written as Utils.Navigation.NavigationParameters because this file
            // imports only Client.Core.Navigation, not the Utils.Navigation namespace.
            var navigationParameters = new Utils.Navigation.NavigationParameters
            {
                {"navigationItem", navigationItem}
            };
            // The two false arguments are positional, so swapping them or changing their order
            // changes which option is switched off.
            await _navigationService.NavigateAsync<ManageInventoryViewModel>(navigationParameters, false, false).ConfigureAwait(false);
        }
    }
}
