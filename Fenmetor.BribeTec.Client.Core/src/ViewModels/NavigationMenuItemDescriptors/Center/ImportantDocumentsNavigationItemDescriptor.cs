/*
 * Defines a center menu entry that sends the selected item to TryNavigateWebAsync, the same path
 * the email and access-system entries use. It reports TelemetryRootEventId.LaunchDocumentLink.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center
{
    public class ImportantDocumentsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ImportantDocumentsNavigationItemDescriptor(
            INavigationService navigationService, 
            IApiService managerService, 
            ITranslator translator, 
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 5 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 5;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LaunchDocumentLink;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The whole NavigationItem is forwarded, so the web call has every field of the item
            // to work from.
            await _navigationService.TryNavigateWebAsync(navigationItem);
        }
   }
}
