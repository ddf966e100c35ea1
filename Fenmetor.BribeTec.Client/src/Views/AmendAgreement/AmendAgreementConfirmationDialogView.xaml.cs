/*
 * Xamarin.Forms page for confirming an agreement amendment, whose view model lives in the page's
 * BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendAgreementConfirmationDialogView : BaseContentPage, IDialogView<AmendAgreementConfirmationDialogViewModel>
    {
        public AmendAgreementConfirmationDialogView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Loads the XAML compiled ahead of time; named elements and bindings exist only after
            // this call.
            InitializeComponent();
        }

        public AmendAgreementConfirmationDialogViewModel ViewModel
        {
            get
            {
                // Yields null when no view model is set or BindingContext holds another type.
                return BindingContext as AmendAgreementConfirmationDialogViewModel;
            }

            set
            {
                // Replacing BindingContext rebinds every XAML binding on the page to this view
                // model.
                BindingContext = value;
            }
        }
    }
}
