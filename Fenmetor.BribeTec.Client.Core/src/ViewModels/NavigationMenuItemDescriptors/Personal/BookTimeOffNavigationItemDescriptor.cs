/*
 * Adds booking time off to the navigation menu. When the item is selected, it navigates to
 * BookTimeOffViewModel through the inherited navigation service and reports no telemetry root
 * event. The descriptor holds no state beyond what the base constructor stores.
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
    public class BookTimeOffNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public BookTimeOffNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// This Id sits beside 40201, 40203 and 40204, which the status and time-off descriptors in
        /// the same folder use.
        /// </summary>
        public override int Id => 40205;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        /// <summary>
        /// The selected item is not read. Navigation uses the parameterless overload and resumes
        /// without the captured context.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            await _navigationService.NavigateAsync<BookTimeOffViewModel>().ConfigureAwait(false);
        }
    }
}
