namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// One sale queued in the volume sales flow and listed on its review page, before the batch
    /// is posted from SaleItem.
    /// </summary>
    public class VolumeSale
    {
        public SaleItem SaleItem { get; set; }

        /// <summary>
        /// The sale's contact as shown on the review row; SaleItem holds only the contact id.
        /// </summary>
        public string ContactFullName { get; set; }

        /// <summary>
        /// The sale's total as shown on the review row, in the sale's currency.
        /// </summary>
        public string FormatPrice => SaleItem?.FormattedTotalAmount;
    }
}
