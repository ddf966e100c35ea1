/*
 * Ties a compiled XAML page to its view model by keeping the model in the page's binding context,
 * so XAML bindings and code share one object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendAgreementSelectInventoryView : BaseContentPage, IView<AmendAgreementSelectInventoryViewModel>
    {
		public AmendAgreementSelectInventoryView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public AmendAgreementSelectInventoryViewModel ViewModel
        {
            // The as cast returns null instead of throwing when the binding context is empty or
            // holds another type.
            get => BindingContext as AmendAgreementSelectInventoryViewModel;
            // Assigning here rebinds the page's XAML bindings to the new model.
            set => BindingContext = value;
        }
    }
}
