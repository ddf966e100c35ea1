/*
 * Xamarin.Forms page built on the shared base page services, with its XAML compiled ahead of time
 * and its typed view model stored in the binding context.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationView : BaseContentPage, IView<ConfirmationViewModel>
    {
        public ConfirmationView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the XAML, so they exist before any binding is set.
            this.InitializeComponent();
        }

        public ConfirmationViewModel ViewModel
        {
            // Any other binding context type reads back as null rather than throwing.
            get => this.BindingContext as ConfirmationViewModel;
            set => this.BindingContext = value;
        }
    }
}
