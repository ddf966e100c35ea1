/*
 * Gives the compiled-XAML invoice details page, a BaseContentPage tied to
 * PreviousInvoicesDetailsViewModel, a parameterless constructor.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousInvoicesDetailsView : BaseContentPage, IView<PreviousInvoicesDetailsViewModel>
    {
        public PreviousInvoicesDetailsView()
        {
            // Builds the controls declared in the page's XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
