/*
 * A Xamarin.Forms page whose controls come from its compiled XAML and whose view model lives only
 * in BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;
using ToolbarItem = Fenmetor.BribeTec.Client.Views.CustomControls.ToolbarItem;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorldKeyPinView : BaseContentPage, IView<WorldKeyPinViewModel>
    {
        public WorldKeyPinView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public WorldKeyPinViewModel ViewModel
        {
            // The getter uses "as", so it returns null whenever BindingContext holds anything
            // other than a WorldKeyPinViewModel. The setter replaces the binding context itself.
            get => BindingContext as WorldKeyPinViewModel; set => BindingContext = value;
        }
    }
}
