/*
 * Puts a recent-termination renewal CRM view model on the inherited renewal-price page and prompts
 * for an end date from the picker or when month-to-month is switched off.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement.VirtualOfficeCrmJourneys
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class RenewRecentTerminationCrmView : AmendUpcomingRenewalPriceView, IView<RenewRecentTerminationCrmViewModel>
	{
		public RenewRecentTerminationCrmViewModel ViewModel
		{
			get => BindingContext as RenewRecentTerminationCrmViewModel;    
			set => BindingContext = value;
		}
		
		public RenewRecentTerminationCrmView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
		{
			EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value").ConfigureAwait(true)));
		}
		
		protected override void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
		{
			// Acts only when the switch goes off (e.Value false) and no end date is held,
			// including when ViewModel is null; this override never calls the base handler.
			if (!e.Value && ViewModel?.EndDate?.Value == null) 
				Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value").ConfigureAwait(true));
		}
	}
}
