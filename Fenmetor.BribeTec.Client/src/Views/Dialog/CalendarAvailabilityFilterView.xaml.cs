/*
 * Compiled XAML page whose typed ViewModel property reads and writes the page's BindingContext, so
 * its bindings resolve against that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarAvailabilityFilterView : ContentPage, IDialogView<CalendarAvailabilityFilterViewModel>
	{
		public CalendarAvailabilityFilterView()
		{
			InitializeComponent();
		}

		public CalendarAvailabilityFilterViewModel ViewModel { 
			// Yields null when BindingContext is unset or holds another type, since the as cast
			// does not throw.
			get => BindingContext as CalendarAvailabilityFilterViewModel;
			set => BindingContext = value;
		}
	}
}
