/*
 * Binds a compiled-XAML Xamarin.Forms page to its membership-details view model and exposes that
 * model under its specific type.
 */
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeMembershipDetailsView : BaseContentPage, IView<BusinessLoungeMembershipDetailsViewModel>
    {
        public BusinessLoungeMembershipDetailsView()
        {
            // Builds the page's controls from the XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base property; the cast throws InvalidCastException if another view model type
        /// was assigned.
        /// </summary>
        public new BusinessLoungeMembershipDetailsViewModel ViewModel => (BusinessLoungeMembershipDetailsViewModel)base.ViewModel;
    }
}
