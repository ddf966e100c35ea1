/*
 * Code-behind for a date-range filter dialog: it hands its two date pickers and its view model to
 * the base view through overrides, and keeps that view model in BindingContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsAndEmailsFilterDialogView : DateFilterDialogBaseView, IDialogView<DocumentsAndEmailsFilterDialogViewModel>
    {
        public DocumentsAndEmailsFilterDialogView()
        {
            // InitializeComponent runs first so the pickers named in the XAML exist before the
            // picker-command setup reads them.
            this.InitializeComponent();
            this.InitializePickerCommands();
        }

        public override ValidatableDatePicker FromPicker => FromDatePicker;

        public override ValidatableDatePicker ToPicker => ToDatePicker;

        public override DateFilterDialogBaseViewModel BaseViewModel => ViewModel;

        public DocumentsAndEmailsFilterDialogViewModel ViewModel
        {
            // The as cast yields null when BindingContext is unset or holds another type.
            get => BindingContext as DocumentsAndEmailsFilterDialogViewModel;
            set
            {
                BindingContext = value;

                // Picker setup runs only for a non-null model, so setting the model to null leaves
                // the pickers as they are.
                if (value != null)
                {
                    this.InitializeDatePickers();
                }
            }
        }
    }
}
