using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.NavigationMenuItemDescriptors
{
    /// <summary>
    /// Menu entry 10904 under the amend-agreement sub-menu: the customer picks the agreement, then
    /// the RenewRecentTermination action opens for it (SelectAgreementViewModel reads the action from this id).
    /// </summary>
    public class RenewRecentTerminationNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public const int NavigationId = 10904;

        public RenewRecentTerminationNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => NavigationId;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreementActions;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Without a customer the picker opens first and forwards to the agreement list; a
            // blocked account goes no further.
            await NavigateOnItemSelected<SelectAgreementViewModel>(navigationItem).ConfigureAwait(false);
        }
    }
}
