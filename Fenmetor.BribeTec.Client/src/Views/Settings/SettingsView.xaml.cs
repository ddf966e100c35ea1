/*
 * Shows a settings page whose language picker drives a view model. Setting ViewModel binds it to
 * both the page and its content. Tapping the language row opens the picker, and each selection
 * change runs the view model's language command when it can run.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Fenmetor.BribeTec.Client.Views.Settings
{
    public partial class SettingsView : DisposableContentPage, IView<SettingsViewModel>
    {
        public SettingsView()
        {
            InitializeComponent();
            
            // On iOS the picker commits its selection only when the user finishes, so a choice
            // raises one SelectedIndexChanged, not one per scroll step.
            LanguagePicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        }

        public SettingsViewModel ViewModel
        {
            get => BindingContext as SettingsViewModel;
            set
            {
                BindingContext = value;
                Content.BindingContext = value;
            }
        }

        public override void Dispose()
        {
            // Setting null clears both binding contexts before base disposal.
            ViewModel = null;

            base.Dispose();
        }

        private void Language_Tapped(object sender, EventArgs e)
        {
            if (!LanguagePicker.IsFocused)
            {
                LanguagePicker.Focus();
            }
        }

        private void LanguagePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Does nothing when ViewModel is null, as after Dispose, or when the command is
            // missing or cannot execute.
            if (ViewModel?.LanguageSelectedCommand != null && ViewModel.LanguageSelectedCommand.CanExecute(null))
            {
                ViewModel.LanguageSelectedCommand.Execute(null);
            }
        }
    }
}
