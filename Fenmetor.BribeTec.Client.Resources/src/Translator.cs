/*
 * Looks up localized strings in an embedded resource set, with the culture read from a stored
 * language setting on every call. The resource manager is built only on first use, and a key with
 * no text comes back unchanged.
 */
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Fenmetor.BribeTec.Client.Resources.Services
{
    public class Translator : ITranslator
    {
        private readonly ISettingsService _settingsService;
        private readonly Lazy<ResourceManager> _resourceManager;

        public Translator(ISettingsService settingsService)
        {
            string resourceName = "Fenmetor.BribeTec.Client.Resources.AppResources";
            Assembly resourceAssembly = typeof(AppResources).Assembly;
            _settingsService = settingsService;
            // Nothing is loaded here; the manager is created on the first non-null key.
            _resourceManager = new Lazy<ResourceManager>(() => new ResourceManager(resourceName, resourceAssembly));
        }

        public string Translate(string key)
        {
            var languageSettings = _settingsService
                .GetValue("LanguageSettings", "en");
            // The culture is built before the null check, so a bad language setting throws even
            // for a null key.
            var cultureInfo = new CultureInfo(languageSettings);
            if (key == null)
            {
                return string.Empty;
            }
            var translation = _resourceManager.Value.GetString(key, cultureInfo);
            if (string.IsNullOrEmpty(translation))
            {
                // Missing or empty entries fall back to the key, so an untranslated "Save" is
                // shown as "Save".
                return key;
            }

            return translation;
        }
    }
}
