/*
 * Defines a company menu entry that opens UpcommingBillViewModel through the inherited generic
 * helper with the item and true. Its view model comes from Client.ViewModels.Billing, not the
 * Client.Core billing namespace.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class UpcomingBillingNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public UpcomingBillingNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 103 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 103;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The type name UpcommingBillViewModel must be kept exactly as spelled, because that
            // is the name of the view model type this code refers to.
            await NavigateOnItemSelected<UpcommingBillViewModel>(navigationItem, true).ConfigureAwait(false);
        }
    }
}
