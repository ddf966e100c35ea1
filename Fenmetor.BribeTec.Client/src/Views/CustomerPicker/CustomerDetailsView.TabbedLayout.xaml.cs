/*
 * When a segment of the button group is chosen, the root details view switches to the tab stored
 * in that segment's tag.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomerDetailsView : BaseContentPage, IView<CustomerDetailsViewModel>
	{
		public CustomerDetailsView()
		{
			InitializeComponent();

			this.SegmentedButtonGroup.ItemChanged = (selectedItemIndex, itemSelected) => {
				// The index argument goes unused, so only the chosen item's Tag decides which tab
				// is shown.
				CustomerDetailsRootView.SelectedTab = itemSelected.Tag;
			};
		}
	}
}
