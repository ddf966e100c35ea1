/*
 * Adds the team status page to the navigation menu. When the item is selected, it navigates to
 * TeamStatusViewModel, a type not named after this class, through the inherited navigation
 * service. It raises no telemetry root event and keeps no state of its own.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class MyTeamStatusNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public MyTeamStatusNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 40203;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is ignored. As in MyStatusNavigationItemDescriptor, null is passed
        /// explicitly as the only argument, and the await does not resume on the captured context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<TeamStatusViewModel>(null).ConfigureAwait(false);
        }
    }
}
