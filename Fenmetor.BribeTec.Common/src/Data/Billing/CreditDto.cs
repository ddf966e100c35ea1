/*
 * Carries credit data as received; Credit.FromDto copies it into a Credit and maps Version and
 * InvoiceNumber to other properties.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class CreditDto
    {
        public int Id { get; set; }

        public int LineItemId { get; set; }

        public int CreditReasonId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        public int RootLineItemId { get; set; }

        public int Version { get; set; }

        public DateTime CreateDate { get; set; }

        public string CreditedBy { get; set; }

        public string InvoiceNumber { get; set; }
    }
}
