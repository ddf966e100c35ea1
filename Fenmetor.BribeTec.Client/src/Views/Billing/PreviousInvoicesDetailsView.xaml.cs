/*
 * Page that builds its compiled XAML layout and exposes its binding context as a typed view model
 * through the IView contract.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesDetailsView : BaseContentPage, IView<PreviousInvoicesDetailsViewModel>
    {
        public PreviousInvoicesDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public PreviousInvoicesDetailsViewModel ViewModel 
        { 
            // Yields null when the binding context is unset or holds another type, since the as
            // cast does not throw.
            get => BindingContext as PreviousInvoicesDetailsViewModel; 
            // Assigning replaces the binding context, so XAML bindings resolve against the new
            // view model.
            set => BindingContext = value; 
        }
    }
}
