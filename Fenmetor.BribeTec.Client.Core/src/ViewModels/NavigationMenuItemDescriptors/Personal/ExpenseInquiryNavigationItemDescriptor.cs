/*
 * Opens the expense inquiry screen when its menu item is selected. It goes straight to
 * ExpenseInquiryViewModel instead of using the base class's account-checking helper.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class ExpenseInquiryNavigationItemDescriptor : SubBaseNavigationItemDescriptor
    {
        public ExpenseInquiryNavigationItemDescriptor(IDescriptorServiceProvider descriptorServiceProvider) : base(descriptorServiceProvider)
        {
        }

        public override int Id => 410;

        public override Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Passes null as the parameters, so the selected navigationItem is not forwarded, and
            // no account context or blocked-account check runs first.
            return _navigationService.NavigateAsync<ExpenseInquiryViewModel>(null);
        }
    }
}
