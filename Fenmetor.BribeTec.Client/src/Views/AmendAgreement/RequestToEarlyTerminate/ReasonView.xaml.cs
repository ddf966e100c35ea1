/*
 * A Xamarin.Forms page keeps its view model in BindingContext, so XAML bindings and code using
 * ViewModel share one object. The injected service provider passes straight to the base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement.RequestToEarlyTerminate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReasonView : BaseContentPage, IView<ReasonViewModel>
    {
        public ReasonView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public ReasonViewModel ViewModel
        {
            // Yields null when BindingContext is unset or holds another type, because the as cast
            // fails without throwing.
            get => BindingContext as ReasonViewModel;
            set => BindingContext = value;
        }
    }
}
