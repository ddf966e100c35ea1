using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomerDetailsView : BaseContentPage, IView<CustomerDetailsViewModel>
	{
	}
}
