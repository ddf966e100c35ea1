/*
 * Flat data carrier for one price list entry: location, product, currency, amount and validity
 * dates, with no behaviour of its own. Nullable members such as BandId, InventoryId and the dates
 * may be absent, and non-nullable ints stay 0 when not set.
 */
using System;

namespace Fenmetor.BribeTec.Common.Services
{
    public class PriceListDto
    {
        public string Id { get; set; }
        public int LocationNumber { get; set; }
        public int? BandId { get; set; }
        public string PriceUnitId { get; set; }
        public int ProductUsageDays { get; set; }
        public int MinimumTerm { get; set; }
        public int MaximumTerm { get; set; }
        public int ProductTypeId { get; set; }
        public int ProductVariantId { get; set; }
        public string ProductDescription { get; set; }
        public int? InventoryId { get; set; }
        public string CurrencyId { get; set; }
        public string CurrencyISOCode2 { get; set; }
        /// <summary>
        /// The amount is a decimal, so it fits CurrencyExtensions.FormatValue and RoundValue
        /// directly.
        /// </summary>
        public decimal Value { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? EditDate { get; set; }
        public DateTime? DeleteDate { get; set; }
    }
}
