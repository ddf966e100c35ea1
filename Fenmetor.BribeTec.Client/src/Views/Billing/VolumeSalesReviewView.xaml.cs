/*
 * Page that displays volume sales for review and forwards a tapped list item to its view model as
 * the current selection; the typed ViewModel property simply reads and writes the page's
 * BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Toolbar = Fenmetor.BribeTec.Client.Views.CustomControls.Toolbar;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumeSalesReviewView : BaseContentPage, IView<VolumeSalesReviewViewModel>
    {
        public VolumeSalesReviewView(IBaseViewServiceProvider baseViewServiceProvider) 
            : base(baseViewServiceProvider)
        {
            // Loads the compiled XAML layout, so the named controls and item-tap handler exist
            // before the page is used.
            InitializeComponent();
        }
        public VolumeSalesReviewViewModel ViewModel
        {
            get
            {
                // Returns null whenever BindingContext holds some other type.
                return BindingContext as VolumeSalesReviewViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        private void SaleItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as cast yields null for an item that isn't a VolumeSale, which clears the
            // selection.
            this.ViewModel.SelectedVolumeSale = e.Item as VolumeSale;
        }
    }
}
