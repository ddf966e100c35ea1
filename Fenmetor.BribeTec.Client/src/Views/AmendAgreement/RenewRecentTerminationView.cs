/*
 * Extends the upcoming-renewal price view so that both the end-date picker and turning off the
 * month-to-month switch open the end-date dialog, each time queued onto the main thread.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    public class RenewRecentTerminationView : AmendUpcomingRenewalPriceView, IView<RenewRecentTerminationViewModel>
    {
        public RenewRecentTerminationView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value")));
        }

        /// <summary>
        /// Hides the base property; the getter yields null when BindingContext holds any other
        /// type.
        /// </summary>
        public new RenewRecentTerminationViewModel ViewModel
        {
            get { return BindingContext as RenewRecentTerminationViewModel; }
            set { BindingContext = value; }
        }

        protected override void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
        {
            if (!e.Value)
            {
                // Only prompts when no end date is set yet, and skips it while the view is being
                // disposed.
                if (ViewModel?.EndDate?.Value == null && !_isDisposing)
                {
                    Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value"));
                }
            }
        }
    }
}
