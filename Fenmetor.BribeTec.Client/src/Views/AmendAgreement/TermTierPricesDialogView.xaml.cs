/*
 * Xamarin.Forms page, compiled from XAML, that serves as the dialog view for the term tier prices
 * view model and keeps that view model in its binding context.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.AmendAgreement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermTierPricesDialogView : BaseContentPage, IDialogView<TermTierPricesDialogViewModel>
    {
        public TermTierPricesDialogView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Loads the compiled XAML; the controls it defines exist only after this call.
            InitializeComponent();
        }

        public TermTierPricesDialogViewModel ViewModel
        {
            get
            {
                // Returns null rather than throwing when the binding context is unset or holds
                // another type.
                return BindingContext as TermTierPricesDialogViewModel;
            }

            set
            {
                BindingContext = value;
            }
        }
    }
}
