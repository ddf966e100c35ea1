/*
 * Hosts a CountryCodeViewModel in a popup page. ViewModel reads and writes BindingContext, and
 * Dispose clears that binding once. The appearing hook focuses the item list, while the
 * disappearing hook and taps take focus from the search entry.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryCodePopUp : PopupPage, IView<CountryCodeViewModel>, IDisposableExtended, IDisposable
    {
        public CountryCodePopUp()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception)
            {
            }
        }

        public string DisplayMode { get; set; }

        public CountryCodeViewModel ViewModel
        {
            // The as cast returns null rather than throwing when BindingContext is unset or holds
            // another type.
            get => BindingContext as CountryCodeViewModel;
            set => BindingContext = value;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // The IsDisposed guard makes repeated Dispose calls do nothing. After disposal,
            // ViewModel returns null.
            if (!IsDisposed)
            {
                BindingContext = null;
                IsDisposed = true;
            }
        }

        protected override async void OnDisappearingAnimationBegin()
        {
            EntrySearch.Unfocus();
            // The base animation starts only after a 100 ms pause following the unfocus. Because
            // the method is async void, the caller does not wait for this pause.
            await Task.Delay(100);
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus is queued on the main thread, so it runs after OnAppearing returns rather than
            // during it.
            Device.BeginInvokeOnMainThread(() => {
                ItemsListView.Focus();
            });
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
            EntrySearch.Unfocus();
        }
    }
}
