using System.Collections.Generic;
using System.IO;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Client.AppStart
{
    public partial class AppSetup
    {
        /// <summary>
        /// The embedded flat settings file: every key the app reads, with its string value.
        /// </summary>
        public const string SettingsResourceName = "Fenmetor.BribeTec.Client.AppStart.appsettings.json";

        /// <summary>
        /// Loads the app's settings (backend and sign-in addresses, api endpoints, keys, timeouts)
        /// from the settings file shipped inside this assembly.
        /// </summary>
        protected virtual void AddConfigurations(IConfigurationBuilder builder)
        {
            using (var stream = typeof(AppSetup).Assembly.GetManifestResourceStream(SettingsResourceName))
            using (var reader = new StreamReader(stream))
            {
                builder.Add(JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd()));
            }
        }
    }
}
