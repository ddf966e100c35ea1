/*
 * Descriptor whose selection is delegated to a generic navigation helper with
 * NavigationItemViewModel as the target, rather than building its own parameters. It reports the
 * same LogTypeCompany telemetry root event as its siblings.
 */
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.NavigationItemMenuDescriptors
{
    public class LogTaskCompanyNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public LogTaskCompanyNavigationItemDescriptor(INavigationService navigationService, IApiService managerService,
            ITranslator translator, IDialogService dialogService) :
            base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// Id 107 is distinct from every other descriptor shown here.
        /// </summary>
        public override int Id => 107;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTypeCompany;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Unlike the sibling descriptors, it does not assemble NavigationParameters itself. It
            // passes the item and a true flag to the generic NavigateOnItemSelected overload,
            // whose handling of both is defined there.
            await this.NavigateOnItemSelected<NavigationItemViewModel>(navigationItem, true).ConfigureAwait(false);
        }
    }
}
