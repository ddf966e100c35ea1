/*
 * Describes a logout. It is a Logout action under the same Login root event and TitanApi area as
 * the login action, and it adds no custom properties.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LogoutSecurityTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LogoutSecurityTelemetryAction() :
            base(Common.TelemetryEvents.TelemetryActionId.Logout,
                Common.TelemetryEvents.TelemetryRootEventId.Login,
                Common.TelemetryEvents.TelemetryArea.TitanApi, true)
        {
        }
    }
}
