/*
 * Plain data for one billing line. TotalPrice is stored as given; nothing here derives it from
 * Quantity and UnitPrice.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    public class BillingItem
    {
        public string Id { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal TotalPrice { get; set; }

        public string Notes { get; set; }

        public BillingServiceItem SelectedServiceItem { get; set; }
    }
}
