/*
 * Code-behind for a Xamarin.Forms page that exposes its binding context as a typed view model and
 * wires the start date picker's command to call ShowDialog with "StartDate.Value" on the main
 * thread.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveWithinThisCentreView : BaseContentPage, IView<MoveWithinThisCentreViewModel>
    {
        public MoveWithinThisCentreView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Must come before the next statement, because StartDatePicker is only assigned when
            // the XAML is loaded here.
            InitializeComponent();

            // The command queues the call on the UI thread and returns at once, so the dialog call
            // is never awaited by the picker.
            this.StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () =>
            {
                // ConfigureAwait(true) keeps the continuation on the UI context.
                await this.ShowDialog("StartDate.Value").ConfigureAwait(true);
            }));
        }

        public MoveWithinThisCentreViewModel ViewModel
        {
            get
            {
                // Returns null, not an exception, when the binding context is unset or of another
                // type.
                return this.BindingContext as MoveWithinThisCentreViewModel;
            }

            set
            {
                this.BindingContext = value;
            }
        }
    }
}
