/*
 * Wires the upcoming-bill page's controls to its view model in code: the results list to the view
 * model's busy flag, result flag and item collection, and the detail controls to properties of the
 * selected sale item by string path.
 */
namespace Fenmetor.BribeTec.Client.Views.Billing
{
    using Fenmetor.BribeTec.Client.ViewModels.Billing;
    using Fenmetor.BribeTec.Client.Views.Pages;
    using Fenmetor.BribeTec.Common;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>
    {
        public UpcommingBillView()
        {
            // Must run before the bindings below, because it creates the named controls they
            // reference.
            this.InitializeComponent();
            this.listView.SetBinding(ListView.IsVisibleProperty, nameof(UpcommingBillViewModel.AnyResult));
            this.listView.SetBinding(ListView.IsRefreshingProperty, nameof(UpcommingBillViewModel.IsBusy));
            this.listView.SetBinding(ListView.ItemsSourceProperty, nameof(UpcommingBillViewModel.UpcommingSaleItems));

            // These paths go through SelectedSaleItem, so while it is null the bound targets keep
            // their default values.
            this.mainTextValueView.SetBinding(MainValueView.CommandParameterProperty, "SelectedSaleItem");
            this.mainTextValueView.SetBinding(MainValueView.MainTextProperty, "SelectedSaleItem.Title");
            this.address1Value.SetBinding(MainValueView.MainTextProperty, "SelectedSaleItem.Booking.BookingReference");

            // This list and the actions list further down both take their items from the same
            // ForwardCharges collection.
            this.productsListView.SetBinding(ListView.ItemsSourceProperty, "SelectedSaleItem.ForwardCharges");
            this.amount.SetBinding(MainValueView.MainTextProperty, "SelectedSaleItem.FormattedTotalAmount");

            this.amount.SetBinding(MainValueView.CommandParameterProperty, "SelectedSaleItem");
            this.actionsListView.SetBinding(ListView.IsRefreshingProperty, "SelectedSaleItem.IsTransientOrActionInProgress");
            this.address1Value.SetBinding(MainValueView.CommandParameterProperty, "SelectedSaleItem");
            this.actionsListView.SetBinding(ListView.ItemsSourceProperty, "SelectedSaleItem.ForwardCharges");
        }
    }
}
