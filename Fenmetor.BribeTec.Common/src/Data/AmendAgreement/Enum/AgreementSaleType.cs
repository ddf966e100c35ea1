/*
 * Lists the kinds of agreement sale. None is 0 and is the default value, and New through
 * RenewRecentTermination take 1 to 5.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
	public enum AgreementSaleType
	{
		None=0,
		New,
		Amend,
		Move,
		Renewal,
		RenewRecentTermination
	}
}
