/*
 * Code-behind for a Xamarin.Forms page that lists previous invoices, exposes its binding context
 * as a typed view model, and hands list taps to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesView : BaseContentPage, IView<PreviousInvoicesViewModel>
    {
        public PreviousInvoicesView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base property, and stores the view model in BindingContext. The getter returns
        /// null when the context holds another type.
        /// </summary>
        public new PreviousInvoicesViewModel ViewModel
        {
            get => BindingContext as PreviousInvoicesViewModel;
            set => BindingContext = value;
        }

        private void PreviousInvoicesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped list item becomes the command parameter, so this needs ViewModel to be
            // set first.
            ViewModel.SelectInvoiceCommand.Execute(e.Item);
        }
    }
}
