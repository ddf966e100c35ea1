/*
 * Describes editing a contact. It is an UpdateService action, where adding uses UpdateCrm, under
 * the AddEditContacts root event, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class EditContactTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public EditContactTelemetryAction(string firstname, string lastname, string email, string accountId) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateService,
                Common.TelemetryEvents.TelemetryRootEventId.AddEditContacts,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The four properties use the same keys as the add contact action.
            CustomProperties.Add("firstname", firstname);
            CustomProperties.Add("lastname", lastname);
            CustomProperties.Add("email", email);
            CustomProperties.Add("account_id", accountId);
        }
    }
}
