/*
 * Popup page for a date-picker prompt; its view model is kept in BindingContext, so the XAML
 * bindings and the ViewModel property share one object.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Rg.Plugins.Popup.Pages;
namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    public partial class DatePickerPromptDialogView : PopupPage, IDialogView<DatePickerPromptDialogViewModel>
    {
        public DatePickerPromptDialogView()
        {
            InitializeComponent();
        }

        public DatePickerPromptDialogViewModel ViewModel
        {
            // Returns null when BindingContext is unset or holds any other type.
            get => BindingContext as DatePickerPromptDialogViewModel;
            set => BindingContext = value;
        }
    }
}
