/*
 * Base popup page for the date-filter dialogs: its constructor builds the XAML layout and wires a
 * background tap that closes the popup.
 */
using Fenmetor.BribeTec.Client.Core.Services.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog.Date
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateFilterDialogBaseView : PopupPage, IPopupNavigationPage
	{
		protected DateFilterDialogBaseView()
		{
			InitializeComponent();

			BackgroundClicked += PopupPage_BackgroundClicked;
		}

		private async void PopupPage_BackgroundClicked(object sender, System.EventArgs e)
		{
			// Removes this page instance from the popup stack.
			await PopupNavigation.Instance.RemovePageAsync(this);
		}
	}
}
