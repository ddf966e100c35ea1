/*
 * Shared base page for the renewal-amendment views. It builds the XAML layout, exposes the
 * end-date picker to subclasses, and gives them a virtual switch-toggle hook. It also records when
 * disposal starts.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendUpcomingRenewalPriceView : Pages.BaseContentPage, IView<AmendUpcomingRenewalPriceViewModel>
	{
	    /// <summary>
	    /// Set before base.Dispose runs, so subclass toggle handlers that run from then on skip
	    /// their dialog.
	    /// </summary>
	    protected bool _isDisposing = false;
        public AmendUpcomingRenewalPriceView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            this.InitializeComponent();
        }

        public new AmendUpcomingRenewalPriceViewModel ViewModel
	    {
	        get { return BindingContext as AmendUpcomingRenewalPriceViewModel; }
	        set { BindingContext = value; }
	    }

        public override void Dispose()
        {
            _isDisposing = true;
            base.Dispose();
        }

        /// <summary>
        /// Exposes the XAML-generated picker so subclasses can assign its PickerCommand.
        /// </summary>
        protected ValidatableDatePicker EndDatePicker => endDatePicker;

        /// <summary>
        /// Does nothing here. Subclasses override it to prompt for an end date.
        /// </summary>
        protected virtual void OnIsMonthToMonthSwitchToggled(object sender, ToggledEventArgs e)
	    {
	    }
    }
}
