/*
 * A page that serves as the view for two view model types, both kept in the single BindingContext,
 * and that clears the list selection after every pick.
 */
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
namespace Fenmetor.BribeTec.Client.Navigation
{
    public partial class NavigationItemView : BaseContentPage, IView<NavigationItemViewModel>, IView<TimeAttendanceNavigationItemViewModel>
    {
        public NavigationItemView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public NavigationItemViewModel ViewModel
        {
            // Returns null when the BindingContext holds a TimeAttendanceNavigationItemViewModel,
            // since `as` gives null for a type it cannot cast to.
            get { return BindingContext as NavigationItemViewModel; }
            set { BindingContext = value; }
        }

        TimeAttendanceNavigationItemViewModel IView<TimeAttendanceNavigationItemViewModel>.ViewModel
        {
            get { return BindingContext as TimeAttendanceNavigationItemViewModel; }
            set { BindingContext = value; }
        }

        public void OnItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs args)
        {
            // Clearing lets the same item fire SelectedItemChanged again when tapped next time.
            ItemsListView.SelectedItem = null;
        }
    }
}
