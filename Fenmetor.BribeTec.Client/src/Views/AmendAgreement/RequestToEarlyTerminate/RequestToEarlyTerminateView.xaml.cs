/*
 * A Xamarin.Forms page whose end-date picker, when invoked, queues ShowDialog on the main thread
 * with the path of the view model's EndDate value. Its ViewModel property reads and writes the
 * page's BindingContext.
 */
#region

using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement.RequestToEarlyTerminate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestToEarlyTerminateView : BaseContentPage, IView<RequestToEarlyTerminateViewModel>
    {
        public RequestToEarlyTerminateView(IBaseViewServiceProvider baseViewServiceProvider) : base(
            baseViewServiceProvider)
        {
            // Must run first, because it creates the XAML-named EndDatePicker used next.
            InitializeComponent();
            // The path passed is "EndDate.Value", built from nameof.
            EndDatePicker.PickerCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await ShowDialog(
                nameof(ViewModel.EndDate) + '.' + nameof(ViewModel.EndDate.Value)).ConfigureAwait(true)));
        }

        public RequestToEarlyTerminateViewModel ViewModel
        {
            // The "as" cast yields null when BindingContext holds another type.
            get => BindingContext as RequestToEarlyTerminateViewModel;
            set => BindingContext = value;
        }
    }
}
