/*
 * Code-behind for a Xamarin.Forms page that binds to a MoveToAnotherCentreDetailViewModel through
 * BindingContext and makes its start and end date pickers open a dialog via the base page's
 * ShowDialog, passing each picker its own string key.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveToAnotherCentreDetailView : BaseContentPage, IView<MoveToAnotherCentreDetailViewModel>
    {
        public MoveToAnotherCentreDetailView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // This must run before the picker assignments below, because it creates the named XAML
            // elements StartDatePicker and EndDatePicker.
            InitializeComponent();

            // Queuing onto the main thread shows the dialog from the UI thread;
            // ConfigureAwait(true) keeps the continuation on the captured context.
            StartDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("StartDate.Value").ConfigureAwait(true)));
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog("EndDate.Value").ConfigureAwait(true)));
        }

        public MoveToAnotherCentreDetailViewModel ViewModel
        {
            get
            {
                // Returns null when BindingContext is unset or holds another type.
                return BindingContext as MoveToAnotherCentreDetailViewModel;
            }

            set
            {
                BindingContext = value;
            }
        }
    }
}
