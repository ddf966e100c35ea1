/*
 * A Xamarin.Forms settings page whose ViewModel property reads and writes its BindingContext, so
 * XAML bindings see the same object.
 */
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperSettingsPage : DisposableContentPage, IView<DeveloperSettingsPageViewModel>
    {
        public DeveloperSettingsPage()
        {
            InitializeComponent();
        }

        public DeveloperSettingsPageViewModel ViewModel
        {
            // Returns null, rather than throwing, when BindingContext is unset or another type.
            get => BindingContext as DeveloperSettingsPageViewModel;
            set => BindingContext = value;
        }
    }
}
