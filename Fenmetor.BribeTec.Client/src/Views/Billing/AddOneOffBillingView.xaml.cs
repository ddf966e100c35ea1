/*
 * Xamarin.Forms page whose view model is its BindingContext, with the start date picker wired to
 * open a dialog.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneOffBillingView : BaseContentPage, IView<OneOffBillingViewModel>
    {
        public AddOneOffBillingView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates StartDatePicker; the picker's command
            // queues ShowDialog onto the main thread.
            StartDatePicker.PickerCommand = new Xamarin.Forms.Command(() => Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await ShowDialog("StartDate.Value").ConfigureAwait(true)));
        }


        public OneOffBillingViewModel ViewModel
        {
            // Returns null when BindingContext is unset or another type.
            get { return BindingContext as OneOffBillingViewModel; }
            set { BindingContext = value; }
        }
    }
}
