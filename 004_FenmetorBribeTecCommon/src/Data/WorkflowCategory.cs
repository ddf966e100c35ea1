namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Members carry implicit values from zero in declaration order, so inserting or reordering
    /// changes stored or compared values.
    /// </summary>
    public enum WorkflowCategory
    {
        CentreHelp,
        CentreProduct,
        CustomerHelp,
        CustomerProduct,
        PersonalHelp,
        PersonalProduct,
        CentreIncidents,
        CentreIssue,
        CentreRequest,
        CentreServiceRequests,
        CustomerIncidents,
        CustomerServiceRequests,
        MyIncidents,
        MyServices,
        PersonalReportIssue,
        PersonalRequest,
        ReportIssue,
        Ticketing,
    }
}
