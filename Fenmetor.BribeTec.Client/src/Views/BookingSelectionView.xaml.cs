/*
 * Xamarin.Forms page that keeps its view model in the binding context and passes whichever list
 * item the user taps to that view model's booking-selection command.
 */
namespace Fenmetor.BribeTec.Client.Views
{
	using Fenmetor.BribeTec.Client.Core.ViewModels;
	using Fenmetor.BribeTec.Common;
	using Fenmetor.BribeTec.Common.Services;
	using Views.CustomControls;
	using Views.Pages;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookingSelectionView : BaseContentPage, IView<BookingSelectionViewModel>
	{
		public BookingSelectionView(IBaseViewServiceProvider baseViewServiceProvider)
			: base(baseViewServiceProvider)
		{
			InitializeComponent();
		}

		public BookingSelectionViewModel ViewModel
		{
			// Reading back through BindingContext means XAML bindings and this property share one
			// object; the getter yields null if the context holds another type.
			get => this.BindingContext as BookingSelectionViewModel;
			set => this.BindingContext = value;
		}

		private void Bookings_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped item goes to the command unchanged, as its parameter.
			this.ViewModel.SelectBookingCommand.Execute(e.Item);
		}
	}
}
