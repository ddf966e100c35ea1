/*
 * Compiled XAML page whose binding context doubles as the typed view model required by the dialog
 * view interface.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditBillingItemDialogView : ContentPage, IDialogView<EditBillingItemDialogViewModel>
	{
		public EditBillingItemDialogView()
		{
			this.InitializeComponent();
		}

		public EditBillingItemDialogViewModel ViewModel
		{
			// Uses as, so a binding context of another type reads back as null instead of
			// throwing.
			get => BindingContext as EditBillingItemDialogViewModel;
			set { this.BindingContext = value; }
		}
    }
}
