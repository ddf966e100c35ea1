/*
 * Parameterless constructor for the home page, whose layout comes from XAML compiled at build time
 * and which implements IView<HomePageViewModel>.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.Services.Dialog;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePageView : BaseContentPage, IView<HomePageViewModel>
    {
        public HomePageView()
        {
            // Builds the page from its XAML, so elements declared there exist only after this
            // call.
            InitializeComponent();
        }
    }
}
