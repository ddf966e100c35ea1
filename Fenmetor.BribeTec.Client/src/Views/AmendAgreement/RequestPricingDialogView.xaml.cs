/*
 * Presents the request-pricing dialog as a page whose binding context also serves as its typed
 * view model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPricingDialogView : BaseContentPage, IDialogView<RequestPricingDialogViewModel>
    {
        public RequestPricingDialogView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public RequestPricingDialogViewModel ViewModel
        {
            // Using "as" returns null, rather than throwing, when the binding context is unset or
            // of another type.
            get => BindingContext as RequestPricingDialogViewModel;
            // Assigning the view model replaces the binding context, so the page's XAML bindings
            // resolve against it.
            set => BindingContext = value;
        }
    }
}
