/*
 * Xamarin.Forms page that loads its compiled XAML and exposes its binding context as a typed
 * CategoryListViewModel for the IView contract.
 */
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryListView : Views.Pages.DisposableContentPage, IView<CategoryListViewModel>
    {
        public CategoryListView()
        {
            InitializeComponent();
        }

        public CategoryListViewModel ViewModel
        {
            get
            {
                // The as cast gives null when BindingContext is unset or holds another type.
                return BindingContext as CategoryListViewModel;
            }
            set
            {
                // Assigning here replaces BindingContext, so the page's bindings re-evaluate
                // against the new view model.
                BindingContext = value;
            }
        }
    }
}
