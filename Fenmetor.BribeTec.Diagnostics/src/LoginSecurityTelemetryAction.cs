/*
 * Describes a login. It is a Login action under the Login root event, tagged with the TitanApi
 * area and true as the final flag.
 */
using System.Globalization;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LoginSecurityTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LoginSecurityTelemetryAction(bool isLocalCacheLogin) :
            base(Common.TelemetryEvents.TelemetryActionId.Login,
                Common.TelemetryEvents.TelemetryRootEventId.Login,
                Common.TelemetryEvents.TelemetryArea.TitanApi, true)
        {
            // The flag is stored as the text True or False, because custom properties take
            // strings.
            CustomProperties.Add("is_local_cache_login", isLocalCacheLogin.ToString(CultureInfo.InvariantCulture));
        }
    }
}
