/*
 * Defines a center menu entry that opens the generic NavigationItemViewModel with the selected
 * item, the same target and key that the personal WorldKeyPin entry uses. It reports
 * TelemetryRootEventId.CheckInAReservation.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class ReceiveAVisitorNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ReceiveAVisitorNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService,
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 1 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 1;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.CheckInAReservation;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // "navigationItem" is the only parameter, so which screen appears depends on the item
            // passed in, not on this class.
            var navigationParameters = new NavigationParameters
            {
                {"navigationItem", navigationItem}
            };

            // ConfigureAwait(false) lets the continuation run off the caller's context, and
            // nothing follows the await.
            await _navigationService.NavigateAsync<NavigationItemViewModel>(navigationParameters).ConfigureAwait(false);
        }
    }
}
