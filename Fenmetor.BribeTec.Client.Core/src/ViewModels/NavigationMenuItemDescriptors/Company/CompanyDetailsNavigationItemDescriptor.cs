/*
 * Defines a company menu entry with two paths. If an account is already selected in the
 * AccountContext view context, it opens CustomerDetailsViewModel for that account. Otherwise it
 * opens CustomerPickerViewModel so the user can choose one. ReplaceDetailPageOnItemSelected swaps
 * the detail page for CategoryViewModel filtered to the Company category.
 */
using Fenmetor.BribeTec.Client.ViewModels;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class CompanyDetailsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public CompanyDetailsNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 100 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 100;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task ReplaceDetailPageOnItemSelected()
        {
            // The Company category value matches the one the contacts and documents entries pass,
            // so all three replace the detail page the same way.
            var navParams = new NavigationParameters()
            {
                { "Category", CategoryType.Company }
            };
            await _navigationService.ReplaceDetailPageAsync<CategoryViewModel>(navParams).ConfigureAwait(false);
        }

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The context is read fresh on each selection, so the branch below follows whichever
            // account is selected at that moment.
            var contextObject = await _navigationService.GetViewContext<AccountContext>().ConfigureAwait(false);

            // Both the context and its SelectedAccount must be non-null to open details; either
            // one missing sends the user to the picker.
            if (contextObject != null && contextObject.SelectedAccount != null) 
            {
                // The search result is tagged with TelemetryRootEventId.UploadAProfileImage. No
                // tab index is set, unlike the contacts entry, which opens on the Contacts tab.
                var companyDetails = new AccountSearchResult(contextObject.SelectedAccount) { TelemetryRootEventId = TelemetryRootEventId.UploadAProfileImage };

                var navigationParameters = new NavigationParameters { { "company", companyDetails } };
                await _navigationService.NavigateAsync<CustomerDetailsViewModel>(navigationParameters).ConfigureAwait(false);
            }
            else
            {
                // The picker receives only the item's Title under the "navigationParameter" key,
                // not the NavigationItem itself.
                var navigationParameters = new NavigationParameters { { "navigationParameter", navigationItem.Title } };
                await _navigationService.NavigateAsync<CustomerPickerViewModel>(navigationParameters).ConfigureAwait(false);
            }
        }
    }
}
