/*
 * Adds the menu entry that launches training. Unlike the other descriptors, it passes the selected
 * navigation item itself to TryNavigateWebAsync rather than navigating to a view model type.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class TrainingLaunchNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public TrainingLaunchNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 402;

        /// <summary>
        /// This is the only descriptor here whose telemetry root event is not None.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.WelcomeLaunchTrainingMenu;

        /// <summary>
        /// The item is forwarded as received. There is no ConfigureAwait(false), so execution
        /// resumes on the captured synchronization context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.TryNavigateWebAsync(navigationItem);
        }
    }
}
