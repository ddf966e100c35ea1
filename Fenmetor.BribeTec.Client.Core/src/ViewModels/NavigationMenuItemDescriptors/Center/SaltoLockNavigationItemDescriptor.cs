/*
 * Defines a center menu entry shown only when the current centre location reports HasSaltoLock.
 * Selecting it sends the item to TryNavigateWebAsync. TelemetryRootEventId is not overridden, so
 * the inherited value applies.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class SaltoLockNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public SaltoLockNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService,
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 7 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 7;

        /// <summary>
        /// This is recomputed on every read, so each check looks up the centre context again rather
        /// than caching a result.
        /// </summary>
        public override bool IsAuthorized { get => CheckHasSaltoLock(); }


        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.TryNavigateWebAsync(navigationItem);
        }

        /// <summary>
        /// Returns false when there is no centre context. For example, a centre with HasSaltoLock
        /// true makes the entry authorized, and a missing centre hides it.
        /// </summary>
        private bool CheckHasSaltoLock()
        {
            // A property getter cannot await, so GetAwaiter().GetResult() blocks the calling
            // thread until the context lookup completes.
            var center = _navigationService.GetViewContext<Location>(Fenmetor.BribeTec.Common.Data.ContextType.Centre).GetAwaiter().GetResult();
            if (center == null)
            {
                return false;
            }
            return center.HasSaltoLock;
        }
    }
}
