/*
 * Lets descriptors take one IDescriptorServiceProvider and unpacks its navigation, manager,
 * translator and dialog services into the base constructor, in the order that constructor expects.
 */
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors
{
    public class SubBaseNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public SubBaseNavigationItemDescriptor(IDescriptorServiceProvider descriptorServiceProvider)
            : base(descriptorServiceProvider.NavigationService,
                descriptorServiceProvider.ManagerService,
                descriptorServiceProvider.Translator,
                descriptorServiceProvider.DialogService)
        {
        }
    }
}
