/*
 * Adds the general settings page to the navigation menu. When the item is selected, it navigates
 * to SettingsViewModel through the inherited navigation service. It reports Id 501 and no
 * telemetry root event. This SettingsViewModel comes from the Client.Core settings namespace, not
 * the one AboutViewModel uses.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors
{
    public class SettingsViewModelNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public SettingsViewModelNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 501;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is ignored. Navigation takes no parameters, and the await resumes off
        /// the caller's context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<SettingsViewModel>().ConfigureAwait(false);
        }
    }
}
