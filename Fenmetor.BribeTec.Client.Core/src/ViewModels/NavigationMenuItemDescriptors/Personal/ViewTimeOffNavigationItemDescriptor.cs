/*
 * Adds viewing time off to the navigation menu. When the item is selected, it navigates to
 * ViewTimeOffViewModel through the navigation service held by the base class. It reports Id 40204,
 * next to the booking entry's 40205, and no telemetry root event. The constructor only forwards
 * services.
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
    public class ViewTimeOffNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ViewTimeOffNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {

        }

        public override int Id => 40204;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is not read. An explicit null argument is passed, matching the status
        /// descriptors, and the continuation runs without the captured context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<ViewTimeOffViewModel>(null).ConfigureAwait(false);
        }
    }
}
