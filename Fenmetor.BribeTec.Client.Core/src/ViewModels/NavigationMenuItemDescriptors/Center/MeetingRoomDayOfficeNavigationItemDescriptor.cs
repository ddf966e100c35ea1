/*
 * Defines a center menu entry that opens BookingSelectionViewModel and passes the selected item
 * under the "navigationItem" key. Because Utils.Navigation is imported, NavigationParameters is
 * used unqualified here. The entry reports TelemetryRootEventId.None.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class MeetingRoomDayOfficeNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public MeetingRoomDayOfficeNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService,
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 10 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 10;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Only the item is passed; no meeting-room or category flag goes with it.
            var navigationParameters = new NavigationParameters{
                {"navigationItem", navigationItem }
            };

            // ConfigureAwait(false) lets the continuation run off the caller's context.
            await _navigationService.NavigateAsync<BookingSelectionViewModel>(navigationParameters).ConfigureAwait(false);
        }
    }
}
