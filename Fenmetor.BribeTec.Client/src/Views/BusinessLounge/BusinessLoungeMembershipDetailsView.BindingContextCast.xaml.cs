/*
 * Declares a compiled-XAML Xamarin.Forms page that exposes its binding context as a typed
 * membership-details view model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeMembershipDetailsView : BaseContentPage, IView<BusinessLoungeMembershipDetailsViewModel>
    {
        /// <summary>
        /// This is null while BindingContext is null, and throws InvalidCastException if the
        /// context is another type.
        /// </summary>
        public BusinessLoungeMembershipDetailsViewModel ViewModel => (BusinessLoungeMembershipDetailsViewModel)BindingContext;
        
        public BusinessLoungeMembershipDetailsView()
        {
            // Builds the page's elements from its XAML.
            InitializeComponent();
        }
    }
}
