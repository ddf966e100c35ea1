/*
 * Backs the expense inquiry confirmation screen, exposing its view model through the Xamarin.Forms
 * BindingContext so the typed view model and the XAML bindings share one object.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.ExpenseInquiry
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpenseInquiryConfirmationView
		: IView<ExpenseInquiryConfirmationViewModel>
	{
		public ExpenseInquiryConfirmationView(IBaseViewServiceProvider baseViewServiceProvider)
			: base(baseViewServiceProvider)
		{
			InitializeComponent();
		}

		public ExpenseInquiryConfirmationViewModel ViewModel
		{
			// The `as` cast yields null when the BindingContext is unset or holds another type.
			get => BindingContext as ExpenseInquiryConfirmationViewModel;
			set => BindingContext = value;
		}
	}
}
