/*
 * Builds the date-filter dialog from XAML and hands its two named date pickers and its
 * binding-context view model to the base view through the overridden FromPicker, ToPicker and
 * BaseViewModel.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateFilterDialogView : DateFilterDialogBaseView, IDialogView<DateFilterViewModel>
    {
        public DateFilterDialogView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the XAML-named pickers that FromPicker
            // and ToPicker return.
            InitializePickerCommands();
        }

        public override ValidatableDatePicker FromPicker { get => this.FromDatePicker; }

        public override ValidatableDatePicker ToPicker => this.ToDatePicker;

        public override Core.ViewModels.Dialog.Date.DateFilterDialogBaseViewModel BaseViewModel => this.ViewModel;

        public DateFilterViewModel ViewModel
        {
            // Null when the binding context is unset or of another type, so BaseViewModel is null
            // too.
            get { return this.BindingContext as DateFilterViewModel; }
            set
            {
                this.BindingContext = value;

                // Assigning null clears the binding context but skips picker initialization.
                if (value != null)
                {
                    InitializeDatePickers();
                }
            }
        }
    }
}
