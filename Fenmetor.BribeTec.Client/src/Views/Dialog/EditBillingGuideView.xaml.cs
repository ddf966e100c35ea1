/*
 * A XAML-compiled Xamarin.Forms page that serves as the dialog view for an
 * EditBillingGuideViewModel, keeping that view model as its binding context.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBillingGuideView : ContentPage, IDialogView<EditBillingGuideViewModel>
    {
        public EditBillingGuideView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter uses an "as" cast, so it returns null whenever the binding context is unset
        /// or holds another type.
        /// </summary>
        public EditBillingGuideViewModel ViewModel { get => this.BindingContext as EditBillingGuideViewModel; set => this.BindingContext = value; }
    }
}
