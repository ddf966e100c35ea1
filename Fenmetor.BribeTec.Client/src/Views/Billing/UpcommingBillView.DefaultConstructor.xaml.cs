/*
 * Gives the XAML-compiled UpcommingBillView page, which implements IView<UpcommingBillViewModel>,
 * a parameterless constructor.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>
	{
		public UpcommingBillView()
		{
			// Builds the page from its XAML markup; code touching named XAML elements must run
			// after this call.
			InitializeComponent();
		}
	}
}
