/*
 * Represents one invoice line for crediting. FromDto maps a LineItemDto, turning nullable amounts
 * and ids into zero and mapping each credit through Credit.FromDto. Computed properties derive the
 * credit state. IsFullyCredited compares the credited amount with Amount, and IsInProgress
 * combines a local flag with credits still in progress. CanCredit requires that neither holds, and
 * LineItemGroup aggregates these flags across its items.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Extensions;

    public class LineItem : ObservableObject
    {
        private bool _isSelected;

        public int Id { get; set; }

        public int InvoiceId { get; set; }

        public string Description { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }

        public decimal TaxAmount { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public decimal TotalCreditQuantity { get; set; }

        public decimal TotalCreditAmount { get; set; }

        public int ServiceSaleId { get; set; }

        public int ServiceCategoryId { get; set; }

        public int ServiceId { get; set; }

        public IEnumerable<Credit> Credits { get; set; }

        public bool HasCreditInProgress { get; set; }

        /// <summary>
        /// FromDto does not set this, and IsInProgress treats it like HasCreditInProgress, so
        /// setting it alone already makes CanCredit false.
        /// </summary>
        public bool IsInProgressLocally { get; set; }

        /// <summary>
        /// Copied from the DTO's CanCredit flag with null as false; this is separate from the
        /// computed CanCredit property.
        /// </summary>
        public bool CanBeCreditedAutomatically { get; set; }

        /// <summary>
        /// FromDto sets neither Currency nor NumberOfDigits, so FormattedAmount depends on a caller
        /// assigning them.
        /// </summary>
        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        public string DateDescription { get; set; }

        public bool IsRecurring { get; set; }

        public string FormattedAmount => this.Currency.FormatValue(this.Amount, this.NumberOfDigits);

        /// <summary>
        /// Math.Abs makes the sign of TotalCreditAmount irrelevant, so Amount 100 with a credit of
        /// -100 or 100 is fully credited and -60 is not. An Amount of 0 or below always counts as
        /// fully credited.
        /// </summary>
        public bool IsFullyCredited => Math.Abs(this.TotalCreditAmount) >= this.Amount;

        public bool CanCredit => !this.IsFullyCredited && !this.IsInProgress;

        /// <summary>
        /// A null StartDate makes the lifted comparison false, so undated items never count as
        /// older than two years. The comparison uses local time.
        /// </summary>
        public bool OlderThanTwoYears => this.StartDate?.AddYears(2) < DateTime.Now;

        public bool IsInProgress => this.IsInProgressLocally || this.HasCreditInProgress;

        public string Title
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.6 shows
                // "(x3)", 2.5 shows "(x2)" and 1.5 rounds to 2 and shows "(x2)". Any quantity that
                // rounds to 1 or less shows the plain description.
                var quantity = Convert.ToInt32(this.Quantity);
                return quantity > 1
                           ? $"{this.Description} (x{quantity})"
                           : this.Description;
            }
        }

        /// <summary>
        /// Null Credits counts as not previously credited.
        /// </summary>
        public bool IsPreviouslyCredited => this.Credits?.Any() ?? false;

        public bool IsPreviouslyCreditedOrHasCreditInProgress => IsPreviouslyCredited || HasCreditInProgress;

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                // Only this property goes through the base SetProperty; the auto-properties raise
                // no change notification.
                this.SetProperty(ref this._isSelected, value);
            }
        }

        public static LineItem FromDto(LineItemDto source)
        {
            if (source == null)
            {
                return null;
            }

            // GetValueOrDefault turns missing amounts and ids into 0 and a missing CanCredit into
            // false. The DTO's non-nullable StartDate and EndDate convert to DateTime?, so they
            // are never null after this mapping.
            var lineItem = new LineItem
                               {
                                   Id = source.Id,
                                   InvoiceId = source.InvoiceId,
                                   Description = source.Description,
                                   Quantity = source.Quantity,
                                   UnitPrice = source.UnitPrice.GetValueOrDefault(),
                                   Amount = source.Amount.GetValueOrDefault(),
                                   TaxAmount = source.TaxAmount.GetValueOrDefault(),
                                   StartDate = source.StartDate,
                                   EndDate = source.EndDate,
                                   TotalCreditAmount = source.TotalCreditAmount.GetValueOrDefault(),
                                   TotalCreditQuantity = source.TotalCreditQuantity.GetValueOrDefault(),
                                   ServiceSaleId = source.ServiceSaleId.GetValueOrDefault(),
                                   ServiceCategoryId = source.ServiceCategoryId.GetValueOrDefault(),
                                   ServiceId = source.ServiceId.GetValueOrDefault(),
                                   Credits = source.Credits?.Select(Credit.FromDto).ToList(),
                                   CanBeCreditedAutomatically = source.CanCredit.GetValueOrDefault(),
                                   IsRecurring = source.IsRecurring
                               };

            // This runs after the initializer because it reads the mapped Credits, and null
            // Credits gives false. The DTO's own HasCreditInProgress is not read here.
            lineItem.HasCreditInProgress = lineItem.Credits?.Any(x => x.IsInProgress) ?? false;

            return lineItem;
        }
    }
}
