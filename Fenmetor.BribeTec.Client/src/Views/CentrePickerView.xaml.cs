/*
 * Shows the centre picker page and exposes its binding context as a typed view model. While
 * visible, it drops focus from the picker's search entry whenever a CentrePickerViewModel sends
 * "UnfocusSearchBar".
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CentrePickerView : BaseContentPage, Common.IView<CentrePickerViewModel>
    {
        public CentrePickerView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public CentrePickerViewModel ViewModel
        {
            // Yields null when the binding context is unset or another type.
            get => BindingContext as CentrePickerViewModel;
            set => BindingContext = value;
        }

        protected override void OnAppearing()
        {
            // The null source argument means a message from any CentrePickerViewModel instance
            // triggers the unfocus.
            MessagingCenter.Subscribe<CentrePickerViewModel>(this, "UnfocusSearchBar", (settings) =>
            {
                CentrePickerControl.SearchEntryControl.UnfocusTextEntry();
            }, null);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so a hidden page stops reacting to the
            // message.
            MessagingCenter.Unsubscribe<CentrePickerViewModel>(this, "UnfocusSearchBar");
            base.OnDisappearing();
        }
    }
}
