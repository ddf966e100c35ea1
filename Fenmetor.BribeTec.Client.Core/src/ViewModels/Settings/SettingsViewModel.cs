/*
 * Backs the language settings screen. The constructor offers two English cultures and restores the
 * saved choice from the "LanguageSettings" key. When LanguageSelectedCommand runs,
 * UpdateLanguageSettings writes the current selection back under that key. It then broadcasts
 * "UpdateMenuItems" through MessagingCenter and records a telemetry action with the chosen culture
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Settings
{
    public class SettingsViewModel : SubBaseViewModel
    {
        private readonly ISettingsService _settingsService;

        private List<Language> _languages;
        private Language _selectedLanguage;

        public SettingsViewModel(IBaseServiceProvider baseServiceProvider, ISettingsService settingsService)
            : base(baseServiceProvider)
        {
            _settingsService = settingsService;

            // Available languages
            Languages = new List<Language>
            {
                new Language { DisplayName = "English (United States)", Name = "en-US"},
                new Language { DisplayName = "English (United Kingdom)", Name = "en-GB"}
            };

            // If nothing is stored, the default "en" is returned; it matches neither "en-US" nor
            // "en-GB", so SelectedLanguage starts as null.
            var storedLanguage = _settingsService.GetValue("LanguageSettings", "en");
            // Matching is an exact string comparison on Name, so a stored value must be one of the
            // listed culture names to be selected.
            SelectedLanguage = Languages.FirstOrDefault(x => x.Name == storedLanguage);

            // The command takes no parameter; it acts on whatever SelectedLanguage holds when it
            // runs.
            LanguageSelectedCommand = new Command(() => UpdateLanguageSettings());
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.Settings;

        public List<Language> Languages { get => _languages; set => SetProperty(ref _languages, value); }
        public Language SelectedLanguage { get => _selectedLanguage; set => SetProperty(ref _selectedLanguage, value); }

        public ICommand LanguageSelectedCommand { get; set; }

        /// <summary>
        /// Set languages to be used in the application
        /// </summary>
        public void UpdateLanguageSettings()
        {
            // With no selection this is null, so null is stored and also passed to the telemetry
            // action.
            var selectedLanguageName = SelectedLanguage?.Name;
            _settingsService.AddOrUpdateValue("LanguageSettings", selectedLanguageName);

            // The value is saved before the message is sent, so any subscriber that reads
            // "LanguageSettings" when the message arrives sees the new choice.
            MessagingCenter.Send<SettingsViewModel>(this, "UpdateMenuItems");
            TelemetryService.TrackActionEvent(new ChangeLanguageSettingsTelemetryAction(selectedLanguageName));
        }
    }
}
