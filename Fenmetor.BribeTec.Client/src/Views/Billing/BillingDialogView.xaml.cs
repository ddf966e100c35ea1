/*
 * Xamarin.Forms page for the billing dialog, whose typed ViewModel property reads and writes the
 * page's BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;
namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillingDialogView : BaseContentPage, IDialogView<BillingDialogViewModel>
    {
        public BillingDialogView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }
        /// <summary>
        /// The as cast yields null whenever BindingContext holds something other than a
        /// BillingDialogViewModel.
        /// </summary>
        public BillingDialogViewModel ViewModel { get => BindingContext as BillingDialogViewModel; set => BindingContext = value; }
    }
}
