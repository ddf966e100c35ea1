/*
 * Defines a personal menu entry that opens the generic NavigationItemViewModel with the selected
 * item, the same target and key that the ReceiveAVisitor center entry uses. It reports
 * TelemetryRootEventId.WorldKeyPinsPageLoad.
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

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class WorldKeyPinNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public WorldKeyPinNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator, 
            IDialogService dialogService) 
            : base(navigationService, managerService, translator, dialogService)
        {

        }

        /// <summary>
        /// The fixed Id 404 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 404;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.WorldKeyPinsPageLoad;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // "navigationItem" is the only parameter, so the content shown depends entirely on the
            // item passed in.
            var navigationParameters = new NavigationParameters
            {
                {"navigationItem", navigationItem},
            };

            // ConfigureAwait(false) lets the continuation run off the caller's context, and
            // nothing follows the await.
            await _navigationService.NavigateAsync<NavigationItemViewModel>(navigationParameters)
                .ConfigureAwait(false);
        }
    }
}
