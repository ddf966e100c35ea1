/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time, exposing its binding
 * context as a typed view model through the IView contract.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomerPicker
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetailsView : BaseContentPage, IView<CustomerDetailsViewModel>
    {
        public CustomerDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the page's XAML elements; anything touching named elements must run after
            // this.
            InitializeComponent();
        }

        public CustomerDetailsViewModel ViewModel
        {
            // Yields null when the binding context is unset or holds another type.
            get => BindingContext as CustomerDetailsViewModel;
            // Replacing the binding context makes XAML bindings re-evaluate against the new view
            // model.
            set => BindingContext = value;
        }
    }
}
