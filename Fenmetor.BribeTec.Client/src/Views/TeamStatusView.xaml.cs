/*
 * Code-behind for a team status page bound to a TeamStatusViewModel, whose handlers clear list
 * selections, open the SortBy control from a button, and take focus from the search entry.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamStatusView : Pages.BaseContentPage, IView<TeamStatusViewModel>, IDisposableExtended
    {
        public TeamStatusView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
            // On iOS, a SortBy choice is applied only when the user finishes picking, not while
            // scrolling.
            SortBy.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        }

        public TeamStatusViewModel ViewModel
        {
            get
            {
                // Null when the binding context is unset or of another type.
                return BindingContext as TeamStatusViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection drops the highlight so the same row can be selected again.
            GroupedEmployeeStatusList.SelectedItem = null;
        }

        public void OnSortByButtonTap(object sender, EventArgs e)
        {
            if (!SortBy.IsFocused)
            {
                // Focus is posted to the main thread, and skipped while SortBy already has it.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        SortBy.Focus();
                    }
                );
            }
        }

        private void Handle_Tapped(object sender, System.EventArgs e)
        {
            EntrySearch.Unfocus();
        }
    }
}
