/*
 * Gives a Xamarin.Forms page, declared as IView of AddParkingBillingViewModel, a parameterless
 * constructor that loads its compiled XAML layout.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddParkingBillingView : BaseContentPage, IView<AddParkingBillingViewModel>
	{
		public AddParkingBillingView()
		{
			// Builds the controls declared in the page's XAML; named elements stay null until this
			// call runs.
			InitializeComponent();
		}
	}
}
