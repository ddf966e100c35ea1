/*
 * Code-behind for the add-parking-billing page: it loads the XAML, wires both date pickers to open
 * a dialog, and exposes the binding context as the typed view model.
 */
using System.Runtime.CompilerServices;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Extensions;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddParkingBillingView : BaseContentPage, IView<AddParkingBillingViewModel>
    {
        public AddParkingBillingView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Must run first, because the named pickers are null until the XAML loads.
            InitializeComponent();

            // Marshals onto the main thread before awaiting ShowDialog; the two commands differ
            // only in the path string passed.
            StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () =>
                await ShowDialog("StartDate.Value").ConfigureAwait(true)));
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () =>
                await ShowDialog("EndDate.Value").ConfigureAwait(true)));
        }

        public AddParkingBillingViewModel ViewModel
        {
            // The as cast yields null when BindingContext holds any other type.
            get { return BindingContext as AddParkingBillingViewModel; }
            set { BindingContext = value; }
        }
    }
}
