/*
 * A Xamarin.Forms search page whose view model lives only in its BindingContext, so XAML bindings
 * and code share one instance.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.GlobalSearch;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Resources;


namespace Fenmetor.BribeTec.Client.Views.GlobalSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlobalSearchView : BaseContentPage, IView<GlobalSearchViewModel>, IDisposableExtended, System.IDisposable
    {
        public GlobalSearchView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Builds the XAML-declared controls, so named elements exist only after this call.
            InitializeComponent();
        }

        public GlobalSearchViewModel ViewModel
        {
            // Yields null when the context is unset or another type, since as does not throw.
            get => BindingContext as GlobalSearchViewModel;
            set => BindingContext = value;
        }
    }
}
