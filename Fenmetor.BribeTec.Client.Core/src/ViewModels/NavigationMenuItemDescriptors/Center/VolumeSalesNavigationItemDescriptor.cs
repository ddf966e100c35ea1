/*
 * Opens SelectBillingItemViewModel in a volume-sales mode for the centre category, passing true as
 * the extra NavigateAsync argument. The company entry AddServiceOrProduct reaches the same view
 * model through the base helper, but without these two parameters.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;


namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class VolumeSalesNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public VolumeSalesNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService,
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 900 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 900;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The selected navigationItem is not included. Only the isVolumeSales flag and
            // CategoryType.Centre reach the billing screen, and the keys are unchecked strings.
            var parameters = new NavigationParameters{
                {"isVolumeSales", true},
                {"Category", CategoryType.Centre }
            };
            // The true argument is positional and is passed to the NavigateAsync overload along
            // with the parameters.
            await _navigationService.NavigateAsync<SelectBillingItemViewModel>(parameters, true).ConfigureAwait(false);
        }
    }
}
