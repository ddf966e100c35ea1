/*
 * Lists workflow categories. The first twelve take 0 to 11, and the last six are second names for
 * CentreIncidents through MyServices (6 to 11).
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum WorkflowCategory
    {
        CentreHelp,
        CentreProduct,
        CustomerHelp,
        CustomerProduct,
        PersonalHelp,
        PersonalProduct,
        CentreIncidents,
        CentreServiceRequests,
        CustomerIncidents,
        CustomerServiceRequests,
        MyIncidents,
        MyServices,

        // The workflow page's names for the same six categories the ticketing service reads.
        CentreIssue = CentreIncidents,
        CentreRequest = CentreServiceRequests,
        ReportIssue = CustomerIncidents,
        Ticketing = CustomerServiceRequests,
        PersonalReportIssue = MyIncidents,
        PersonalRequest = MyServices,
    }
}
