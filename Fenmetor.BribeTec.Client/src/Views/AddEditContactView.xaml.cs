/*
 * One compiled XAML page serves as the view for both adding and editing a contact, and both
 * view-model properties share the page's BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>, IView<EditContactViewModel>
    {
        public AddEditContactView(IBaseViewServiceProvider baseViewServiceProvider) : base(
            baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public AddContactViewModel ViewModel
        {
            // The `as` cast returns null while an EditContactViewModel is bound.
            get => BindingContext as AddContactViewModel;
            set => BindingContext = value;
        }

        /// <summary>
        /// The explicit interface implementation lets the same page also satisfy
        /// IView&lt;EditContactViewModel&gt;; setting it replaces any AddContactViewModel binding.
        /// </summary>
        EditContactViewModel IView<EditContactViewModel>.ViewModel
        {
            get => BindingContext as EditContactViewModel;
            set => BindingContext = value;
        }
    }
}
