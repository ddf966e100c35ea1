/*
 * A Xamarin.Forms page that builds its XAML layout and exposes its binding context as a typed view
 * model, so assigning ViewModel binds the page.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.LogTask.Company
{
    public partial class SetUpTaxExemptionsView : BaseContentPage, IView<SetUpTaxExemptionsViewModel>
    {
        public SetUpTaxExemptionsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }

        public SetUpTaxExemptionsViewModel ViewModel
        {
            // Yields null when the context is unset or holds another type.
            get => this.BindingContext as SetUpTaxExemptionsViewModel;
            set => this.BindingContext = value;
        }
    }
}
