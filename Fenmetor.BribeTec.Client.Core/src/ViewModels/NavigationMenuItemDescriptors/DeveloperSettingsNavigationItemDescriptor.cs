/*
 * Adds the developer settings page to the navigation menu. When the item is selected, it navigates
 * to DeveloperSettingsPageViewModel through the navigation service held by the base class. It
 * raises no telemetry root event. All four services go straight to the base constructor.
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
    public class DeveloperSettingsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public DeveloperSettingsNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// This is the only negative Id among these descriptors. Keep that in mind if items are
        /// matched, filtered or sorted by Id.
        /// </summary>
        public override int Id => -1;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is ignored, and navigation passes no parameters.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<DeveloperSettingsPageViewModel>().ConfigureAwait(false);
        }
    }
}
