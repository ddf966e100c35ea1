/*
 * Xamarin.Forms page for a confirmation prompt dialog, which keeps its typed view model in the
 * page's BindingContext to meet the dialog view contract.
 */
using System.Diagnostics.CodeAnalysis;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPromptDialogView : ContentPage, IDialogView<ConfirmationPromptDialogViewModel>
    {
        public ConfirmationPromptDialogView()
        {
            InitializeComponent();
        }

        public ConfirmationPromptDialogViewModel ViewModel
        {
            // The getter uses "as", so it returns null when the BindingContext is unset or holds
            // another type.
            get => BindingContext as ConfirmationPromptDialogViewModel;
            set => BindingContext = value;
        }
    }
}
