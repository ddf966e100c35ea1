/*
 * Tax number display settings: Invisible is 1 and the rest follow as 2, 3 and 4, so 0 matches no
 * member.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum TaxNumberSetting
    {
        Invisible = 1,
        VisibleButOptional,
        VisibleAndMandatory,
        VisibleMandatoryCanOptOut
    }
}
