/*
 * Xamarin.Forms page that exposes its BindingContext as a CategoryViewModel and clears the list's
 * selection after each pick.
 */
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryView : BaseContentPage, IView<CategoryViewModel>
    {
        public CategoryView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }
        
        public CategoryViewModel ViewModel
        {
            // The `as` cast yields null when no context is set or it holds another type.
            get => BindingContext as CategoryViewModel;
            set => BindingContext = value;
        }

        public async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection lets the same row be picked again.
            ItemsListView.SelectedItem = null;
        }
    }
}
