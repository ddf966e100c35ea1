/*
 * Dialog page code-behind with a typed view model stored in BindingContext, and the XAML built
 * when the page is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class ConfirmationDialogWithDescriptionView : ContentPage, IDialogView<ConfirmationDialogWithDescriptionViewModel>
    {
        public ConfirmationDialogWithDescriptionView()
        {
            // Builds the compiled XAML element tree, so named elements are only usable after this
            // call.
            InitializeComponent();
        }

        public ConfirmationDialogWithDescriptionViewModel ViewModel
        {
            get => BindingContext as ConfirmationDialogWithDescriptionViewModel;
            // Replacing BindingContext re-points every XAML binding on the page to the new view
            // model.
            set => BindingContext = value;
        }
    }
}
