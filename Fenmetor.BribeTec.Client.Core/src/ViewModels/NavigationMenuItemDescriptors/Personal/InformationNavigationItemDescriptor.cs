/*
 * Opens the about screen (AboutViewModel) when its menu item is selected, using the services
 * supplied by the descriptor service provider.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class InformationNavigationItemDescriptor : SubBaseNavigationItemDescriptor
    {
        public InformationNavigationItemDescriptor(IDescriptorServiceProvider descriptorServiceProvider) : base(descriptorServiceProvider)
        {
        }

        public override int Id => 411;

        public override Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Navigates with null parameters, skipping the account-context lookup and
            // blocked-account dialog that the base generic helper performs.
            return _navigationService.NavigateAsync<AboutViewModel>(null);
        }
    }
}
