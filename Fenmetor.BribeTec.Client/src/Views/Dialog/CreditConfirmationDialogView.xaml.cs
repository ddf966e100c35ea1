/*
 * Xamarin.Forms dialog view whose typed ViewModel property reads and writes the page's
 * BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    public partial class CreditConfirmationDialogView : IDialogView<CreditConfirmationDialogViewModel>
    {
        public CreditConfirmationDialogView() => InitializeComponent();
        public CreditConfirmationDialogViewModel ViewModel
        {
            // Yields null, rather than throwing, when BindingContext is unset or holds another
            // type.
            get => BindingContext as CreditConfirmationDialogViewModel;
            set => BindingContext = value;
        }
    }
}
