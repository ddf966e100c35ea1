/*
 * A Xamarin.Forms page whose typed view model lives in BindingContext, so the XAML bindings and
 * the code share one object.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEfileCategoryView : BaseContentPage, IView<AddEfileCategoryViewModel>
    {
        public AddEfileCategoryView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the compiled XAML.
            InitializeComponent();
        }

        public AddEfileCategoryViewModel ViewModel
        {
            // Yields null rather than throwing when BindingContext is unset or holds another type.
            get => BindingContext as AddEfileCategoryViewModel;
            // Setting this rebinds every XAML binding on the page to the new object.
            set => BindingContext = value;
        }
    }
}
