/*
 * Code-behind for a Xamarin.Forms page that builds its compiled XAML on construction and exposes
 * its binding context, typed as the billing-item selection view model, through ViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    /// <summary>
    /// Allows user to select their billing items.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectBillingItemView : BaseContentPage, IView<SelectBillingItemViewModel>
    {
        public SelectBillingItemView(IBaseViewServiceProvider baseViewServiceProvider) : base(
            baseViewServiceProvider)
        {
            // Loads the XAML-defined content, so it must run before any named element is used.
            InitializeComponent();
        }

        /// <summary>
        /// The ViewModel for this View
        /// </summary>
        public SelectBillingItemViewModel ViewModel
        {
            // The as cast yields null rather than throwing when no binding context is set or it
            // holds another type.
            get => BindingContext as SelectBillingItemViewModel;
            // Assigning here replaces the binding context, so the page's bindings resolve against
            // the new view model.
            set => BindingContext = value;
        }
    }
}
