/*
 * Defines a company menu entry that opens ViewAllCompanyTicketsViewModel through the inherited
 * generic helper with false as its flag. The center tickets entry instead calls NavigateAsync
 * directly without any parameters.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class ViewCompanyTicketsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ViewCompanyTicketsNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 106 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 106;

        public override TelemetryRootEventId TelemetryRootEventId =>
            TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Passing false here sets this entry apart from the billing and documents entries,
            // which pass true to the same helper.
            await NavigateOnItemSelected<ViewAllCompanyTicketsViewModel>(navigationItem, false).ConfigureAwait(false);
        }
    }
}
