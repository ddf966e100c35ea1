/*
 * Describes crediting a service on a previous invoice. It is a Credit action under the
 * PreviousInvoiceSearch root event in the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class CreditPreviousInvoiceTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public CreditPreviousInvoiceTelemetryAction(string invoiceId, string serviceId, string serviceName) :
            base(Common.TelemetryEvents.TelemetryActionId.Credit,
                Common.TelemetryEvents.TelemetryRootEventId.PreviousInvoiceSearch,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The invoice id, together with the service id and service name, identifies which
            // service on which invoice was credited.
            CustomProperties.Add("invoice_id", invoiceId);
            CustomProperties.Add("service_id", serviceId);
            CustomProperties.Add("service_name", serviceName);
        }
    }
}
