/*
 * Opens the same InventoryCalendarViewModel as the inventory calendar entry, but with
 * isMeetingRoom set to true. For example, picking this entry sends {isMeetingRoom: true,
 * navigationItem: item}, while the inventory entry sends false for the flag.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class MeetingRoomCalendarNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public MeetingRoomCalendarNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 2 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 2;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The "isMeetingRoom" key and the bool type must match what the inventory calendar
            // entry sends, because both entries target one view model.
            var navigationParameters = new Utils.Navigation.NavigationParameters
            {
                {"isMeetingRoom", true},
                {"navigationItem", navigationItem}
            };

            // ConfigureAwait(false) lets the continuation run off the caller's context, and
            // nothing follows the await.
            await _navigationService.NavigateAsync<InventoryCalendarViewModel>(navigationParameters).ConfigureAwait(false);
        }
    }
}
