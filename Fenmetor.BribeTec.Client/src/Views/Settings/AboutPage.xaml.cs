/*
 * Settings page built from XAML markup that exposes its binding context as a typed AboutViewModel.
 */
namespace Fenmetor.BribeTec.Client.Views.Settings
{
    using Fenmetor.BribeTec.Client.ViewModels.Settings;
    using Fenmetor.BribeTec.Client.Views.Pages;
    using Fenmetor.BribeTec.Common;

    public partial class AboutPage : DisposableContentPage, IView<AboutViewModel>
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        public AboutViewModel ViewModel
        {
            // Returns null when the binding context is unset or holds another type.
            get => BindingContext as AboutViewModel;
            set => BindingContext = value;
        }
    }
}
