namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Translation keys of page titles, used through nameof so a renamed key fails to compile.
    /// </summary>
    public static class AppLabels
    {
        public const string CompanyDetails = nameof(CompanyDetails);
    }
}
