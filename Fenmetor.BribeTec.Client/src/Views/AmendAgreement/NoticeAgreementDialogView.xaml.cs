/*
 * A compiled-XAML page that serves as the dialog view for NoticeAgreementDialogViewModel and
 * exposes that view model through the page's BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoticeAgreementDialogView : BaseContentPage, IDialogView<NoticeAgreementDialogViewModel>
    {
        public NoticeAgreementDialogView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public NoticeAgreementDialogViewModel ViewModel
        {
            // The as-cast yields null when BindingContext is unset or holds another type, so
            // callers must check the result before using it.
            get => BindingContext as NoticeAgreementDialogViewModel;
            set => BindingContext = value;
        }
    }
}
