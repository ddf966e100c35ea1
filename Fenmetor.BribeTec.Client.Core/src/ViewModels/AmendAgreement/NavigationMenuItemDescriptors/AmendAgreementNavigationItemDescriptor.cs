/*
 * Registers menu entry 109 under the amend-agreement telemetry root. Selecting it opens a
 * NavigationItemViewModel for the item through the base class's generic navigation helper, which
 * is where the child entries are listed.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.NavigationMenuItemDescriptors
{
    /// <summary>
    /// Menu entry 109, the amend-agreement sub-menu of the Customer category. Its children
    /// (10901-10910) are the amend actions; a blocked account is stopped here.
    /// </summary>
    public class AmendAgreementNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public AmendAgreementNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The child entries use 109 followed by two digits, 10901 to 10910.
        /// </summary>
        public override int Id => 109;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreement;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Only the target view model is chosen here; the navigation itself is done by the
            // generic base overload.
            await NavigateOnItemSelected<NavigationItemViewModel>(navigationItem).ConfigureAwait(false);
        }
    }
}
