/*
 * Code-behind for the payment allocation page: it loads the XAML layout, makes the payment date
 * picker open a date dialog, and keeps its view model in the binding context.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
public partial class PaymentAllocationView : BaseContentPage, IView<PaymentAllocationViewModel>, IDisposableExtended {
		public PaymentAllocationView (IBaseViewServiceProvider baseViewServiceProvider) : base (baseViewServiceProvider) {
			InitializeComponent ();
			// Must follow InitializeComponent, which creates PaymentDatePicker.
			PaymentDatePicker.PickerCommand = new Command (ShowDatePickerDialog);
		}

		/// <summary>
		/// Returns null when the binding context holds another type.
		/// </summary>
		public PaymentAllocationViewModel ViewModel {
			get { return BindingContext as PaymentAllocationViewModel; }
			set { BindingContext = value; }
		}

		private void ShowDatePickerDialog ()
		{
			// Runs the dialog on the main thread, whatever thread invoked the command.
			Device.BeginInvokeOnMainThread (async () => await ShowDialog ("PaymentDate.Value").ConfigureAwait (true));
		}
    }
}
