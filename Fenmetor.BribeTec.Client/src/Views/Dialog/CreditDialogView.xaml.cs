/*
 * Hosts a dialog page whose view model is stored as the page's BindingContext, so the XAML
 * bindings and the ViewModel property share the same object.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditDialogView : BaseContentPage, IDialogView<CreditDialogViewModel>
    {
        public CreditDialogView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public CreditDialogViewModel ViewModel
        {
            // Yields null when BindingContext is unset or holds another type, because the as-cast
            // does not throw.
            get => BindingContext as CreditDialogViewModel;
            set => BindingContext = value;
        }
    }
}
