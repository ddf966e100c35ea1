/*
 * Describes adding a contact. It is an UpdateCrm action under the AddContact root event in the
 * ClientPortal area, with false as the final base flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddContactTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddContactTelemetryAction(string firstname, string lastname, string email, string accountId) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateCrm,
                Common.TelemetryEvents.TelemetryRootEventId.AddContact,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // First name, last name, email and account id are stored as four separate custom
            // properties under lower-case keys.
            CustomProperties.Add("firstname", firstname);
            CustomProperties.Add("lastname", lastname);
            CustomProperties.Add("email", email);
            CustomProperties.Add("account_id", accountId);
        }
    }
}
