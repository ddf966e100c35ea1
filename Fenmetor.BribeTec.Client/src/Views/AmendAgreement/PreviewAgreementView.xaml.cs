/*
 * Xamarin.Forms page for previewing an amended agreement, whose typed ViewModel property reads and
 * writes the page's BindingContext so XAML bindings resolve against that view model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewAgreementView : BaseContentPage , IView<PreviewAgreementViewModel>
    {
        public PreviewAgreementView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public PreviewAgreementViewModel ViewModel
        {
            // Yields null when no context is set or the context has another type.
            get => BindingContext as PreviewAgreementViewModel;
            set => BindingContext = value;
        }
    }
}
