/*
 * Adds the menu entry for viewing the current world key pin. It shares WorldKeyPinViewModel with
 * the request-pin descriptor and is set apart by the parameter key it sends. The item's
 * ChildViewIdentitifer is carried as the value, and the navigation call is identical, including
 * the true flag.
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
    public class ViewWorldKeyPinNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ViewWorldKeyPinNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 40401;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // A null navigationItem throws here before navigation. The key "viewWorldKeyPin" has
            // to match the name the target view model looks up, or the value will not be found
            // there.
            var navigationParameters = new NavigationParameters
            {
                { "viewWorldKeyPin", navigationItem.ChildViewIdentitifer }
            };

            // ConfigureAwait(false) means nothing after this await relies on the UI context, and
            // the method ends at this point.
            await _navigationService.NavigateAsync<WorldKeyPinViewModel>(navigationParameters, true).ConfigureAwait(false);
        }
    }
}
