/*
 * Compiled XAML page for the early-termination summary confirmation screen, whose typed ViewModel
 * property simply reads and writes the page's BindingContext.
 */
namespace Fenmetor.BribeTec.Client.Views.AmendAgreement.RequestToEarlyTerminate
{
	using Common;
	using Common.Services;

	using CustomControls;

	using Pages;


	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SummaryConfirmationView : BaseContentPage, IView<Core.ViewModels.AmendAgreement.RequestToEarlyTerminate.SummaryConfirmationViewModel>
	{
		public SummaryConfirmationView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
		{
			this.InitializeComponent();
		}

		public Core.ViewModels.AmendAgreement.RequestToEarlyTerminate.SummaryConfirmationViewModel ViewModel
		{
			// The as cast yields null, not an exception, when the BindingContext is unset or holds
			// another type.
			get => this.BindingContext as Core.ViewModels.AmendAgreement.RequestToEarlyTerminate.SummaryConfirmationViewModel;
			set => this.BindingContext = value;
		}
	}
}
