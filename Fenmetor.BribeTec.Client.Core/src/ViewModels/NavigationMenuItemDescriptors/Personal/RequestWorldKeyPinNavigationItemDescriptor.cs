/*
 * Adds the menu entry for requesting a new world key pin. It opens WorldKeyPinViewModel, which
 * ViewWorldKeyPinNavigationItemDescriptor also opens. The parameter key is the only thing that
 * tells that view model which of the two entries led there. The item's ChildViewIdentitifer
 * travels along as that key's value.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class RequestWorldKeyPinNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public RequestWorldKeyPinNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 40402;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // navigationItem must not be null, because reading ChildViewIdentitifer would throw a
            // NullReferenceException before any navigation happens. The key
            // "requestNewWorldKeyPin" must match what WorldKeyPinViewModel reads.
            var navigationParameters = new NavigationParameters
            {
                { "requestNewWorldKeyPin", navigationItem.ChildViewIdentitifer }
            };

            // This uses the same call shape, including the true flag, as the view-pin descriptor,
            // so the two entries differ only in their parameter key.
            await _navigationService.NavigateAsync<WorldKeyPinViewModel>(navigationParameters, true).ConfigureAwait(false);
        }
    }
}
