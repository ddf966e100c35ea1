/*
 * Xamarin.Forms page for amending an upcoming renewal. It shares the base page's layout and
 * end-date picker. Tapping the picker, or turning off the month-to-month switch while no end date
 * is set, calls ShowDialog("EndDate.Value") on the main thread.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    public class AmendUpcomingRenewalView : AmendUpcomingRenewalPriceView, IView<AmendUpcomingRenewalViewModel>
    {
        public AmendUpcomingRenewalView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Replaces the picker's default command. The dialog call is queued on the main thread
            // and its result is not returned to the command.
            EndDatePicker.PickerCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await ShowDialog("EndDate.Value").ConfigureAwait(true));
            });
        }

        /// <summary>
        /// Typed view of BindingContext. It is null when the context holds a different view-model
        /// type.
        /// </summary>
        public new AmendUpcomingRenewalViewModel ViewModel
        {
            get { return BindingContext as AmendUpcomingRenewalViewModel; }
            set { BindingContext = value; }
        }

        protected override void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
        {
            // For example, if the switch goes to false with EndDate.Value null and the page is not
            // disposing, the dialog is shown. If an end date is already set, nothing happens.
            if (!e.Value && ViewModel?.EndDate?.Value == null && !_isDisposing)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await ShowDialog("EndDate.Value").ConfigureAwait(true));
            }
        }
    }
}
