/*
 * Code-behind for a recurring-billing page: the constructor wires both date pickers to open a date
 * dialog, the ViewModel property reads and writes the page's BindingContext, and turning the
 * month-to-month switch off with no end date set opens the end-date dialog.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRecurringBillingView : BaseContentPage, IView<RecurringBillingViewModel>
    {
        public AddRecurringBillingView (IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            InitializeComponent ();
            // ShowDialog receives a property path such as StartDate.Value, built with nameof so
            // the path follows renames.
            StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog(nameof(ViewModel.StartDate) + "." + nameof(ViewModel.StartDate.Value)).ConfigureAwait(true)));
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog(nameof(ViewModel.EndDate) + "." + nameof(ViewModel.EndDate.Value)).ConfigureAwait(true)));
        }
        public RecurringBillingViewModel ViewModel
        {
            get
            {
                // Yields null when BindingContext is unset or holds another type.
                return BindingContext as RecurringBillingViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }
        private void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Prompts only when the switch turns off and no end date exists, and skips the prompt
            // while the content has no binding context.
            if(Content.BindingContext != null && !e.Value && ViewModel?.EndDate?.Value == null)
            {
                Device.BeginInvokeOnMainThread(async () => await ShowDialog(nameof(ViewModel.EndDate) + "." + nameof(ViewModel.EndDate.Value)).ConfigureAwait(true));                
            }
        }
    }
}
