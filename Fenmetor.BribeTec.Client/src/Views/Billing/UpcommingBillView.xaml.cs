/*
 * Upcoming bill page that builds its XAML layout in the constructor and exposes its binding
 * context as a typed view model. Each time the page appears, it queues work on the main thread
 * that waits briefly and then calls SetSelectedIndex on the segmented buttons.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    /// <summary>
    /// This view represents all data from Upcomming Bill review
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>
    {
        /// <summary>
        /// Constructor for the view
        /// </summary>
        /// <param name="baseViewServiceProvider"></param>
        public UpcommingBillView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            this.InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The selection call runs after OnAppearing has returned, and the 20 ms delay pushes
            // it later still, not during the appearing call itself.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(20).ConfigureAwait(true);
                SegmentedButtons.SetSelectedIndex();
            });
        }
        
        public UpcommingBillViewModel ViewModel
        {
            // The "as" cast yields null instead of throwing when the binding context is not an
            // UpcommingBillViewModel.
            get => BindingContext as UpcommingBillViewModel;
            set => BindingContext = value;
        }
    }
}
