/*
 * Adds the user information page to the navigation menu. When the item is selected, it navigates
 * to UserSettingsViewModel, a type not named after this class, through the navigation service held
 * by the base class. It reports Id 503, next to 501 and 502, and no telemetry root event.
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
    public class UserInformationNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public UserInformationNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 503;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is not read. The parameterless navigation call and
        /// ConfigureAwait(false) match the settings and about descriptors.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<UserSettingsViewModel>().ConfigureAwait(false);
        }
    }
}
