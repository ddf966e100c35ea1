/*
 * Code-behind for a Xamarin.Forms view listing customer bookings, which hands each tapped list
 * item to the view model's selection command.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerBookingsView : IView<CustomerBookingsViewModel>
    {
        public CustomerBookingsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public CustomerBookingsViewModel ViewModel
        {
            // Stored as BindingContext so XAML bindings see the same object; the as-cast yields
            // null when the context is unset or another type.
            get => BindingContext as CustomerBookingsViewModel;
            set => BindingContext = value;
        }

        void CustomerBookingsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Passes the tapped item itself as the command parameter, so ViewModel must already be
            // assigned.
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
