/*
 * Lists the units a notice period can be given in. Unknown starts at 1, so Week is 2 and Year is
 * 5, and the default value 0 matches no member.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    public enum NoticePeriodUnit
    {
		Unknown = 1,
        Week,
        Month,
        Day,
		Year
	}
}
