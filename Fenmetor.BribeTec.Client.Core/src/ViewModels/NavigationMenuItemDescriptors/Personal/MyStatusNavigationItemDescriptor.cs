/*
 * Adds the user's own status page to the navigation menu. When the item is selected, it navigates
 * to MyStatusViewModel through the navigation service held by the base class. It reports Id 40201
 * and no telemetry root event. The constructor only forwards its four services.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class MyStatusNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public MyStatusNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {

        }

        public override int Id => 40201;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // This passes an explicit null argument, unlike the parameterless calls in the
            // settings descriptors. The selected item itself is never read.
            await _navigationService.NavigateAsync<MyStatusViewModel>(null).ConfigureAwait(false);
        }
    }
}
