/*
 * Defines a company menu entry that works like the company details entry but opens
 * CustomerDetailsViewModel on its Contacts tab when an account is selected, and falls back to
 * CustomerPickerViewModel when none is. ReplaceDetailPageOnItemSelected shows CategoryViewModel
 * for the Company category.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company
{
    public class ContactsNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public ContactsNavigationItemDescriptor(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// The fixed Id 101 differs from the Id of every other descriptor in this set.
        /// </summary>
        public override int Id => 101;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // The account context is fetched fresh on each selection, so a change of account
            // between selections is picked up.
            var contextObject = await _navigationService.GetViewContext<AccountContext>().ConfigureAwait(false);

            // The null-conditional covers both a missing context and a missing account; in either
            // case the else branch opens the picker.
            if (contextObject?.SelectedAccount != null)
            {
                // CompanyDetailsTabIndex is the int value of
                // CompanyDetailsAndContactsTabNames.Contacts, so reordering that enum changes
                // which tab opens. The telemetry id is set to ViewContacts.
                var companyDetails = new AccountSearchResult(contextObject.SelectedAccount)
                {
                    CompanyDetailsTabIndex = (int)CompanyDetailsAndContactsTabNames.Contacts,
                    TelemetryRootEventId = TelemetryRootEventId.ViewContacts
                };

                // The "company" key is the same one the company details entry uses, so both
                // entries open one details view model and differ only in the fields set above.
                var navigationParameters = new NavigationParameters { { "company", companyDetails } };
                await _navigationService.NavigateAsync<CustomerDetailsViewModel>(navigationParameters).ConfigureAwait(false);
            }
            else
            {
                // The picker gets only the item's Title, passed as "navigationParameter".
                var navigationParameters = new NavigationParameters { { "navigationParameter", navigationItem.Title } };
                await _navigationService.NavigateAsync<CustomerPickerViewModel>(navigationParameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This is identical to the company details entry's override, sending CategoryType.Company
        /// to CategoryViewModel.
        /// </summary>
        public override async Task ReplaceDetailPageOnItemSelected()
        {
            var navParams = new NavigationParameters()
            {
                { "Category", CategoryType.Company }
            };
            await _navigationService.ReplaceDetailPageAsync<CategoryViewModel>(navParams).ConfigureAwait(false);
        }
    }
}
