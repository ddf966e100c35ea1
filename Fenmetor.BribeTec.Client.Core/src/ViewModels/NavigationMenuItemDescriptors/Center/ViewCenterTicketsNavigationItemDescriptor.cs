/*
 * Defines a center menu entry that opens ViewAllCenterTicketsViewModel without any parameters and
 * reports TelemetryRootEventId.None. Its company counterpart goes through the base generic helper
 * instead of calling NavigateAsync directly.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class ViewCenterTicketsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ViewCenterTicketsNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService,
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 9 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 9;
        public override TelemetryRootEventId TelemetryRootEventId => 
            TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The selected item is ignored, so the tickets page opens the same way no matter which
            // item triggered it. ConfigureAwait(false) lets the continuation run off the caller's
            // context.
            await _navigationService.NavigateAsync<ViewAllCenterTicketsViewModel>().ConfigureAwait(false);
        }
    }
}
