/*
 * Page code-behind that builds its XAML-defined UI and exposes its view model by storing it as the
 * page's binding context.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
	public partial class ConfirmationMessageView : BaseContentPage, IView<ConfirmationMessageViewModel>
	{
		public ConfirmationMessageView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
		{
			this.InitializeComponent();
		}

		public ConfirmationMessageViewModel ViewModel
		{
			// The as-cast yields null, not an exception, when the binding context is unset or
			// another type.
			get { return BindingContext as ConfirmationMessageViewModel; }
			set { BindingContext = value; }
		}
	}
}
