/*
 * Lists the actions that amend an agreement. None is 0 and the rest count up from 1, so
 * AmendUpcomingRenewalPrice is 1 and Upgrade is 16. Because the numbers follow declaration order,
 * inserting a member renumbers every member after it.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
	public enum AmendAgreementAction
	{
		None = 0,
		AmendUpcomingRenewalPrice,
		AmendUpcomingRenewal,
		AmendRecentRenewal,
		RenewRecentTermination,
		MoveWithinThisCentre,
		MoveToAnotherCentre,
		ChangeProduct,
		UpgradeDowngradeProduct,
		RequestToEarlyTerminate,
		RequestFullCancellation,
		Extend,
		Move,
		Renew,
		SameCentreChange,
		ToAnotherCentre,
		Upgrade,
	}
}
