/*
 * Xamarin.Forms page for amending a recently renewed agreement. It reuses the base page's layout
 * and end-date picker. It replaces the picker's command so that a tap calls
 * ShowDialog("EndDate.Value") on the main thread.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    public class AmendRecentRenewalView : AmendUpcomingRenewalPriceView, IView<AmendRecentRenewalViewModel>
    {
        public AmendRecentRenewalView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // The command only schedules the dialog on the main thread. Its awaited result is not
            // passed back to the picker.
            EndDatePicker.PickerCommand = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await ShowDialog("EndDate.Value").ConfigureAwait(true));
            });
        }

        /// <summary>
        /// Hides the base ViewModel with a typed view of BindingContext. It returns null when the
        /// context is another type.
        /// </summary>
        public new AmendRecentRenewalViewModel ViewModel
        {
            get { return BindingContext as AmendRecentRenewalViewModel; }
            set { BindingContext = value; }
        }

        protected override void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Prompts only when the switch turns off, no end date is set, and the page is not
            // being disposed. A null view model counts as having no end date.
            if (!e.Value && ViewModel?.EndDate?.Value == null && !_isDisposing)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await ShowDialog("EndDate.Value").ConfigureAwait(true));
            }
        }
    }
}
