/*
 * Opens InventoryCalendarViewModel with the selected item and an isMeetingRoom flag set to false.
 * MeetingRoomCalendarNavigationItemDescriptor opens the same view model with the flag set to true,
 * so this flag is the only difference between the two calendar entries.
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
    public class InventoryCalendarNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public InventoryCalendarNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 3 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 3;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The type is written as Utils.Navigation.NavigationParameters because this file has
            // no using directive for that namespace. The keys are plain strings, so the compiler
            // does not catch a misspelling.
            var navigationParameters = new Utils.Navigation.NavigationParameters
            {
                {"isMeetingRoom", false },
                {"navigationItem", navigationItem }
            };
            // ConfigureAwait(false) lets the continuation run off the caller's context, and
            // nothing follows the await.
            await _navigationService.NavigateAsync<InventoryCalendarViewModel>(navigationParameters).ConfigureAwait(false);
        }
    }
}
