/*
 * Defines a center menu entry that hands the whole selected navigation item to the navigation
 * service's TryNavigateWebAsync call instead of opening a view model. It reports
 * TelemetryRootEventId.LaunchAccessSystem for that entry.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class AccessSystemLaunchNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public AccessSystemLaunchNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 6 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 6;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LaunchAccessSystem;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // There is no ConfigureAwait(false) here, unlike the view-model descriptors, so the
            // method resumes on the captured context. Nothing runs after the await.
            await _navigationService.TryNavigateWebAsync(navigationItem);
        }
    }
}
