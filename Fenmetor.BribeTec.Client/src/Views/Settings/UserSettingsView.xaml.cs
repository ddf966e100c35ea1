/*
 * Xamarin.Forms page built from compiled XAML whose binding context doubles as its typed view
 * model.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsView : DisposableContentPage, IView<UserSettingsViewModel>
    {
        public UserSettingsView()
        {
            // Loads the compiled XAML, so its bindings exist before any view model is assigned.
            this.InitializeComponent();
        }

        public UserSettingsViewModel ViewModel
        {
            get
            {
                // The as-cast yields null rather than throwing when no context or another type is
                // set.
                return this.BindingContext as UserSettingsViewModel;
            }
            set
            {
                this.BindingContext = value;
            }
        }
    }
}
