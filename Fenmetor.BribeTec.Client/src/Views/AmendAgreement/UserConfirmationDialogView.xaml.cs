/*
 * A Xamarin.Forms page acting as the dialog view for a confirmation view model, which it stores in
 * and reads from the page's binding context.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserConfirmationDialogView : BaseContentPage, IDialogView<UserConfirmationDialogViewModel>
    {
        public UserConfirmationDialogView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public UserConfirmationDialogViewModel ViewModel
        {
            // The "as" cast yields null when no view model is set or the context holds another
            // type.
            get { return BindingContext as UserConfirmationDialogViewModel; }
            // XAML bindings on the page then resolve against this view model.
            set { BindingContext = value; }
        }
    }
}
