/*
 * Xamarin.Forms page whose XAML is compiled at build time, exposing its binding context as a typed
 * view model for the IView contract.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestRetainerTransferView : Pages.BaseContentPage, IView<RequestRetainerTransferViewModel>
    {
        public RequestRetainerTransferView(IBaseViewServiceProvider baseViewServiceProvider) : base(
            baseViewServiceProvider)
        {
            // Loads the compiled XAML; bindings resolve against whatever ViewModel is assigned
            // afterwards.
            InitializeComponent();
        }

        public RequestRetainerTransferViewModel ViewModel
        {
            // Yields null if the binding context holds another type, since the as cast fails
            // quietly.
            get => BindingContext as RequestRetainerTransferViewModel;
            // Replacing the binding context makes the page's XAML bindings re-evaluate against the
            // new model.
            set => BindingContext = value;
        }
    }
}
