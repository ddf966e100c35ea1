/*
 * Code-behind for a XAML view that loads its markup-defined components and exposes its binding
 * context as a typed view model, so assigning the view model rebinds the view.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class PreviousInvoicesCreditView : BaseContentPage, IView<PreviousInvoicesCreditViewModel>
    {
        public PreviousInvoicesCreditView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public PreviousInvoicesCreditViewModel ViewModel
        {
            // Yields null when the binding context is unset or holds another type, because the
            // 'as' cast does not throw.
            get { return BindingContext as PreviousInvoicesCreditViewModel; }
            set { BindingContext = value; }
        }
    }
}
