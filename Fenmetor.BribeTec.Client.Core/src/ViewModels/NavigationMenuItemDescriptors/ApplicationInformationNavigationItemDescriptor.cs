/*
 * Adds the about page to the navigation menu. When the item is selected, it asks the shared
 * navigation service inherited from the base class to open AboutViewModel. It reports Id 502 and
 * no telemetry root event. The descriptor keeps no state of its own.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors
{
    public class ApplicationInformationNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ApplicationInformationNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 502;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is never read, so any item routed to this descriptor opens the same
        /// page. ConfigureAwait(false) lets the method finish off the caller's synchronization
        /// context, so nothing after the await may touch UI state.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<AboutViewModel>().ConfigureAwait(false);
        }
    }
}
