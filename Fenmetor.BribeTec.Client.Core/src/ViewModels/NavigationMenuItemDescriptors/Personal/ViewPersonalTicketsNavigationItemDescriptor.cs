/*
 * Opens the list of the user's personal tickets when its menu item is selected, navigating
 * straight to ViewAllPersonalTicketsViewModel.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class ViewPersonalTicketsNavigationItemDescriptor : SubBaseNavigationItemDescriptor
    {
        public ViewPersonalTicketsNavigationItemDescriptor(IDescriptorServiceProvider descriptorServiceProvider) : base(descriptorServiceProvider)
        {
        }

        public override int Id => 409;

        public override Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Uses the parameterless NavigateAsync overload, so the selected navigationItem is
            // dropped and no account or blocked check happens.
            return _navigationService.NavigateAsync<ViewAllPersonalTicketsViewModel>();
        }
    }
}
