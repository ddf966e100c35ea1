/*
 * Binds both date pickers of the dialog to its view model. Each picker takes its errors, validity
 * and enabled state from the view model, and its nullable date is bound two-way to FromDate or
 * ToDate.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
	public partial class SelectDatesDialogView : DateFilterDialogBaseView, IDialogView<SelectDatesDialogViewModel>
	{
		private void ApplyDatePickerBindings()
		{
			// These string paths are not checked when compiling, so they must match the
			// validatable property names exactly.
			FromDatePicker.SetBinding(ValidatableDatePicker.ErrorsProperty, "FromDateValidatable.Errors");
			FromDatePicker.SetBinding(VisualElement.IsEnabledProperty, nameof(SelectDatesDialogViewModel.IsDatePickerEnabled));
			FromDatePicker.SetBinding(ValidatableDatePicker.IsValidProperty, "FromDateValidatable.IsValid");
			// TwoWay writes a date picked here back to FromDate, rather than only showing it.
			FromDatePicker.SetBinding(ValidatableDatePicker.NullableDateProperty, nameof(SelectDatesDialogViewModel.FromDate), BindingMode.TwoWay);

			ToDatePicker.SetBinding(ValidatableDatePicker.ErrorsProperty, "ToDateValidatable.Errors");
			ToDatePicker.SetBinding(VisualElement.IsEnabledProperty, nameof(SelectDatesDialogViewModel.IsDatePickerEnabled));
			ToDatePicker.SetBinding(ValidatableDatePicker.IsValidProperty, "ToDateValidatable.IsValid");
			ToDatePicker.SetBinding(ValidatableDatePicker.NullableDateProperty, nameof(SelectDatesDialogViewModel.ToDate), BindingMode.TwoWay);
		}
	}
}
