/*
 * Defines a company menu entry that opens DocumentsAndEmailsViewModel through the inherited
 * generic helper with true as its flag. It also overrides ReplaceDetailPageOnItemSelected so that,
 * like the other company entries, the detail page becomes CategoryViewModel. It reports
 * TelemetryRootEventId.None.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class DocumentsAndEmailsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public DocumentsAndEmailsNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 102 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 102;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Passing true matches the previous and upcoming billing entries. ViewCompanyTickets
            // passes false, and AddServiceOrProduct supplies no flag.
            await NavigateOnItemSelected<DocumentsAndEmailsViewModel>(navigationItem, true).ConfigureAwait(false);
        }

        public override async Task ReplaceDetailPageOnItemSelected()
        {
            // The category is the same Company value used by the other company entries.
            var navParams = new NavigationParameters()
            {
                { "Category", CategoryType.Company }
            };
            // ConfigureAwait(false) lets the continuation run off the caller's context, and
            // nothing follows the await.
            await _navigationService.ReplaceDetailPageAsync<CategoryViewModel>(navParams).ConfigureAwait(false);
        }
    }
}
