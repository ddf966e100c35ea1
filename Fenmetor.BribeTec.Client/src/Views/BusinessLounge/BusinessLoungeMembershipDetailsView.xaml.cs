/*
 * Code-behind for a XAML page that builds its compiled markup, sets a fixed title and exposes its
 * binding context as a typed view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeMembershipDetailsView : BaseContentPage, Fenmetor.BribeTec.Common.IView<BusinessLoungeMembershipDetailsViewModel>
    {
        public BusinessLoungeMembershipDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Must run first, since it creates the elements that the XAML declares.
            InitializeComponent();

            Title = "Membership details";
        }

        public BusinessLoungeMembershipDetailsViewModel ViewModel
        {
            // The as cast yields null, not an exception, when the context is unset or another
            // type.
            get => BindingContext as BusinessLoungeMembershipDetailsViewModel;
            set => BindingContext = value;
        }
    }
}
