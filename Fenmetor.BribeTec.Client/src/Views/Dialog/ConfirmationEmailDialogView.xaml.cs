/*
 * Gives a compiled XAML dialog a typed ViewModel property that reads and writes the page's binding
 * context.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class ConfirmationEmailDialogView : IDialogView<ConfirmationEmailDialogViewModel>
    {
        public ConfirmationEmailDialogView()
        {
            InitializeComponent();
        }

        public ConfirmationEmailDialogViewModel ViewModel
        {
            // Uses a cast that yields null instead of throwing when the binding context is unset
            // or another type.
            get => BindingContext as ConfirmationEmailDialogViewModel;
            // Setting this replaces the binding context, so the XAML bindings then resolve against
            // the new view model.
            set => BindingContext = value;
        }
    }
}
