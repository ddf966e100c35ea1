/*
 * A XAML-compiled page for booking details whose typed ViewModel property reads and writes
 * BindingContext, so markup bindings resolve against the assigned view model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Rg.Plugins.Popup.Pages;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingDetailsView : BaseContentPage, IView<BookingDetailsViewModel>
    {
        public BookingDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
			InitializeComponent();
		}

        public BookingDetailsViewModel ViewModel
        {
            // Returns null when BindingContext is unset or holds another type, because "as" yields
            // null instead of throwing.
            get => this.BindingContext as BookingDetailsViewModel;
            set => this.BindingContext = value;
        }
    }
}
