namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
	/// <summary>
	/// a fop order can be linked to another fop/product order. This indicates what the relationship is.
	/// </summary>
	public enum OrderOverrideType
	{
		/// <summary>No overriden order</summary>
		None=0,

		/// <summary>This order is overriding another order</summary>
		Override,

		/// <summary>This order was overriden by another order</summary>
		Reliven,

		/// <summary>This is a replacement for a cancelled/terminated order</summary>
		AmendRenewal,

		/// <summary>This order overrides an existing order</summary>
		Overrider,

		INTERNAL_USER_OVERRIDE
	}
}
