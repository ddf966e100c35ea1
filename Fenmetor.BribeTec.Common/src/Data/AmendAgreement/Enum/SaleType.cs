/*
 * Lists sale types with explicit values 1000 apart, from NewSale = 1000 to AwaitingTermination =
 * 8000. Unknown (0) is the default value.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
	public enum SaleType
	{
		Unknown = 0,

		NewSale = 1000,

		Renewal = 2000,

		Move = 3000,

		Extension = 4000,

		Expansion = 5000,

		Termination = 6000,

		Merge = 7000,

		AwaitingTermination = 8000
	}
}
