/*
 * Code-behind for a compiled XAML page that keeps its view model as the BindingContext, hands the
 * service provider to its base constructor, then loads the page's XAML.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageInventoryView : IView<ManageInventoryViewModel>
    {
        public ManageInventoryView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter uses "as", so it yields null while BindingContext is unset or holds another
        /// type; setting it replaces the context that the page's bindings resolve against.
        /// </summary>
        public ManageInventoryViewModel ViewModel { get => BindingContext as ManageInventoryViewModel; set => BindingContext = value; }
    }
}
