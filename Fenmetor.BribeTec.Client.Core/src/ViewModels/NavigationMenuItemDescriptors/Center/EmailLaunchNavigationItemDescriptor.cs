/*
 * Defines a center menu entry that, like the access-system and documents entries, passes the
 * selected item straight to TryNavigateWebAsync rather than opening a view model. It reports
 * TelemetryRootEventId.LaunchEmail.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class EmailLaunchNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public EmailLaunchNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 4 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 4;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LaunchEmail;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The await has no ConfigureAwait(false), so the method resumes on the captured
            // context.
            await _navigationService.TryNavigateWebAsync(navigationItem);
        }
    }
}
