/*
 * Menu descriptor that, once its navigation item is selected, opens NumberOfOccupantsViewModel and
 * passes it the selected item as a navigation parameter. All four services go unchanged to
 * BaseNavigationItemDescriptor, which supplies the _navigationService field used for the
 * navigation.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.NavigationItemMenuDescriptors
{
    public class NumberOfOccupantsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public NumberOfOccupantsNavigationItemDescriptor(INavigationService navigationService, IApiService managerService,
            ITranslator translator, IDialogService dialogService) :
            base(navigationService, managerService, translator, dialogService)
        {
        }
        /// <summary>
        /// Id 10704 is unique among the shown descriptors, and LogTypeCompany is the shared
        /// telemetry root event.
        /// </summary>
        public override int Id => 10704;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTypeCompany;
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The selected item travels under the key "navigationItem". Renaming this string on
            // only one side means the target view model cannot find the item.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "navigationItem", navigationItem }
            };
            // The navigation is the last step, so ConfigureAwait(false) leaves no later code that
            // depends on the resuming context.
            await _navigationService.NavigateAsync<NumberOfOccupantsViewModel>(navigationParameters)
                    .ConfigureAwait(false);
        }
    }
}
