namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// The tabs of the company details page, by their index.
    /// </summary>
    public enum CompanyDetailsAndContactsTabNames
    {
        CompanyDetails,
        Contacts
    }
}
