using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Names of date formats for IFormatSource.GetFormat, for dates written into CRM requests.
    /// </summary>
    public static class GregorianFormatType
    {
        public static string YearMonthDate => DateTimeFormats.YearMonthDate;
    }
}
