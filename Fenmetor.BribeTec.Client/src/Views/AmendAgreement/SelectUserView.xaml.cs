/*
 * Xamarin.Forms page whose typed ViewModel property simply reads and writes the page's
 * BindingContext, so assigning a view model is what feeds the XAML bindings; the constructor hands
 * the services to the base page.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectUserView : BaseContentPage, IView<SelectUserViewModel>
    {
        public SelectUserView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the compiled XAML.
            InitializeComponent();
        }

        public SelectUserViewModel ViewModel
        {
            // Gives null when the context is unset or holds another type.
            get { return BindingContext as SelectUserViewModel; }
            set { BindingContext = value; }
        }
    }
}
