/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and exposes its BindingContext
 * as a typed ContactPickerViewModel to satisfy the IView contract.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPickerview : Pages.BaseContentPage, IView<ContactPickerViewModel>
    {
        public ContactPickerview(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public ContactPickerViewModel ViewModel
        {
            // The as cast returns null rather than throwing when the BindingContext is unset or
            // holds another type.
            get { return BindingContext as ContactPickerViewModel; }
            set { BindingContext = value; }
        }
    }
}
