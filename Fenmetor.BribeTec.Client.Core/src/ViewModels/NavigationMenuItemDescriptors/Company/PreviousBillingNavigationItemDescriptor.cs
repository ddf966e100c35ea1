/*
 * Defines a company menu entry that opens PreviousInvoicesViewModel by delegating to the inherited
 * generic NavigateOnItemSelected<T> helper with the item and true. It reports
 * TelemetryRootEventId.None.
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
    public class PreviousBillingNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public PreviousBillingNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 104 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 104;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The true flag is the same one the upcoming billing and documents entries pass. No
            // ReplaceDetailPageOnItemSelected override exists here.
            await NavigateOnItemSelected<PreviousInvoicesViewModel>(navigationItem, true).ConfigureAwait(false);
        }
    }
}
