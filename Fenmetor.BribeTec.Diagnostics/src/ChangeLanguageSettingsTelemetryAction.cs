/*
 * Describes saving a new profile language. It is a Put action under the ProfileLanguageSave root
 * event, tagged with the TitanApi area instead of ClientPortal and with true as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class ChangeLanguageSettingsTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public ChangeLanguageSettingsTelemetryAction(string languageName) :
            base(Common.TelemetryEvents.TelemetryActionId.Put,
                Common.TelemetryEvents.TelemetryRootEventId.ProfileLanguageSave,
                Common.TelemetryEvents.TelemetryArea.TitanApi, true)
        {
            // The language name is stored as given.
            CustomProperties.Add("languageName", languageName);
        }
    }
}
