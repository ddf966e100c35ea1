namespace Fenmetor.BribeTec.Common.Data.LogTask
{
    /// <summary>
    /// None is zero, the default when no log task is chosen; the rest number upward in declaration
    /// order.
    /// </summary>
    public enum LogTaskAction
    {
        None,
		/// <summary>
		/// Application Log Task - To update Number of Occupants
		/// </summary>
        CompanyLogTaskNumberOfOccupants,
		/// <summary>
		/// Application Log Task - To receive a temporary payment while a Retainer Order transfer is in progress
		/// </summary>
        CompanyLogTaskRequestRetainerTransfer,
		/// <summary>
		/// Application Log Task - To log booking change
		/// </summary>
        CompanyLogTaskBookingCorrection,
		/// <summary>
		/// Application Log Task - To log a tax exempt request from customer
		/// </summary>
        CompanyLogTaskSetupTaxExemption,
		/// <summary>
		/// Application Log Task - To allocate an unattributed payment
		/// </summary>
        CompanyLogTaskPaymentAllocation,
		/// <summary>
        /// Application Log Task - To enter Inventory Info
        /// </summary>
        CenterManageInventory
    }
}
