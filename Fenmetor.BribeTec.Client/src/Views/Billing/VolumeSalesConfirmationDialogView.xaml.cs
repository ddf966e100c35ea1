/*
 * A Xamarin.Forms page with compiled XAML that serves as a dialog view, keeping its view model in
 * the page's BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VolumeSalesConfirmationDialogView : ContentPage, IDialogView<VolumeSalesConfirmationDialogViewModel>
    {
        public VolumeSalesConfirmationDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter uses "as", so it yields null whenever BindingContext holds anything other
        /// than this view model type.
        /// </summary>
        public VolumeSalesConfirmationDialogViewModel ViewModel { get => BindingContext as VolumeSalesConfirmationDialogViewModel; set => BindingContext = value; }
    }
}
