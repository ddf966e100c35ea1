namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;

    /// <summary>
    /// Xamarin page for MoveToAnotherCentrePickerView.xaml.
    /// </summary>
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MoveToAnotherCentrePickerView : global::Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage, global::Fenmetor.BribeTec.Common.IView<global::Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.MoveToAnotherCentrePickerViewModel>
    {
        /// <summary>
        /// Initialize a new instance of the view
        /// </summary>
        /// <param name="baseViewServiceProvider">Service containing navigation methods</param>
        public MoveToAnotherCentrePickerView(global::Fenmetor.BribeTec.Common.Services.IBaseViewServiceProvider baseViewServiceProvider) : 
                base(baseViewServiceProvider)
        {
            // Must run before the page is used, because CentrePickerControl is only assigned by
            // InitializeComponent.
            this.InitializeComponent();
        }

        /// <summary>
        /// View model in binding context
        /// </summary>
        public global::Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.MoveToAnotherCentrePickerViewModel ViewModel
        {
            get
            {
                // Returns null when the binding context is not a
                // MoveToAnotherCentrePickerViewModel, so callers must check for null.
                return this.BindingContext as global::Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.MoveToAnotherCentrePickerViewModel;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        /// <summary>
        /// Get call after view page is visibled
        /// </summary>
        protected override void OnAppearing()
        {
            // Subscribed on each appearance and removed in OnDisappearing, so the page only reacts
            // to "UnfocusSearchBar" while visible and never holds more than one handler. The
            // message string must match the one the view model sends exactly.
            MessagingCenter.Subscribe<global::Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.MoveToAnotherCentrePickerViewModel>(this, "UnfocusSearchBar", (settings) =>
            {
                CentrePickerControl.SearchEntryControl.UnfocusTextEntry();
            }, null);
            base.OnAppearing();
        }

        /// <summary>
        /// Get call when view page is disappared
        /// </summary>
        protected override void OnDisappearing()
        {
            // Must use the same sender type and message string as the subscription; otherwise the
            // handler stays registered and keeps this page alive after it is gone.
            MessagingCenter.Unsubscribe<global::Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.MoveToAnotherCentrePickerViewModel>(this, "UnfocusSearchBar");
            base.OnDisappearing();
        }
    }
}
