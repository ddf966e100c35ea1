/*
 * Defines a company menu entry that opens SelectBillingItemViewModel through the inherited generic
 * NavigateOnItemSelected<T> helper, passing only the item. It reports TelemetryRootEventId.None.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class AddServiceOrProductNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public AddServiceOrProductNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 108 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 108;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Unlike the billing-history entries, this uses the one-argument form of the helper,
            // so no boolean flag is supplied.
            await NavigateOnItemSelected<SelectBillingItemViewModel>(navigationItem).ConfigureAwait(false);
        }
    }
}
