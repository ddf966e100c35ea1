/*
 * Code-behind page that uses its BindingContext as the upgrade/downgrade view model and makes the
 * start and end date pickers call ShowDialog with the matching view-model path.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    /// <summary>
    /// Upgrade Downgrade Product view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeDowngradeProductView : BaseContentPage, IView<UpgradeDowngradeProductViewModel>
    {
        public UpgradeDowngradeProductView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            this.InitializeComponent();
            // BeginInvokeOnMainThread queues the dialog onto the UI thread, and
            // ConfigureAwait(true) resumes on the captured context.
            StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("StartDate.Value").ConfigureAwait(true)));
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value").ConfigureAwait(true)));
        }

        /// <summary>
        /// Typed access to BindingContext: the getter returns null when the context is another
        /// type, and the setter replaces the binding context.
        /// </summary>
        public UpgradeDowngradeProductViewModel ViewModel
        {
            get { return BindingContext as UpgradeDowngradeProductViewModel; }
            set { BindingContext = value; }
        }

        void AccordionView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
