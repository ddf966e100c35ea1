/*
 * Code-behind for a date-range dialog that hands its two validating date pickers and its view
 * model to a shared base view. Setting ViewModel swaps the BindingContext and, when non-null, runs
 * InitializeDatePickers.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
    public partial class SelectDatesDialogView : DateFilterDialogBaseView, IDialogView<SelectDatesDialogViewModel>
    {
        public SelectDatesDialogView()
        {
            InitializeComponent();
            // This runs after InitializeComponent, which creates FromDatePicker and ToDatePicker.
            InitializePickerCommands();
        }

        public override ValidatableDatePicker FromPicker => FromDatePicker;
        public override ValidatableDatePicker ToPicker => ToDatePicker;
        public override DateFilterDialogBaseViewModel BaseViewModel => ViewModel;
        public SelectDatesDialogViewModel ViewModel
        {
            // This yields null if the BindingContext holds another type.
            get { return BindingContext as SelectDatesDialogViewModel; }
            set
            {
                BindingContext = value;
                // Assigning null clears the context but skips picker setup.
                if (null != value)
                {
                    this.InitializeDatePickers();
                }
            }
        }
    }
}
