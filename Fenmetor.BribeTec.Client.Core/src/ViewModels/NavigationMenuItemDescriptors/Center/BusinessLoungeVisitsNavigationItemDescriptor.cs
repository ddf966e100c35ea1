/*
 * Defines a center menu entry that opens BusinessLoungeVisitsViewModel without any navigation
 * parameters. The target page therefore gets nothing about which item was picked, and the entry
 * reports TelemetryRootEventId.None.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class BusinessLoungeVisitsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public BusinessLoungeVisitsNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 11 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 11;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The navigationItem argument is not used. ConfigureAwait(false) lets the continuation
            // run off the caller's context, which has no effect on the result because nothing
            // follows.
            await _navigationService.NavigateAsync<BusinessLoungeVisitsViewModel>().ConfigureAwait(false);
        }
    }
}
