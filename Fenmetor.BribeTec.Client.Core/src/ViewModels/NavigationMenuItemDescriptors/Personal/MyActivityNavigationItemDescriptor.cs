/*
 * Describes a navigation menu entry that opens the MyActivityViewModel screen when the user
 * selects it, with all services supplied through the base class.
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
    public class MyActivityNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        /// <summary>
        /// All four services go unchanged to the base class; this class adds no state of its own.
        /// </summary>
        public MyActivityNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// 40202 fills the gap between my status (40201) and team status (40203).
        /// </summary>
        public override int Id => 40202;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected navigationItem is ignored, and navigation always targets
        /// MyActivityViewModel with a null parameter. ConfigureAwait(false) lets the continuation
        /// run off the caller's context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<MyActivityViewModel>(null).ConfigureAwait(false);
        }
    }
}
