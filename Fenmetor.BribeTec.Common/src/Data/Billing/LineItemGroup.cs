/*
 * Gathers line items of one service into an observable collection and derives totals and credit
 * state from its items on each read. Adding or removing items raises the collection's change
 * events, while IsSelected raises PropertyChanged itself.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Extensions;

    public class LineItemGroup : ObservableCollection<LineItem>
    {
        private bool _isSelected;

        public LineItemGroup() 
        {
            
        }

        public LineItemGroup(IEnumerable<LineItem> lineItems)
            : base(lineItems)
        {
        }

        public int ServiceId { get; set; }

        public string ServiceName { get; set; }

        public string Icon { get; set; }

        public DateTime DateTime { get; set; }

        public bool IsRecurring { get; set; }

        public int Quantity { get; set; }

        /// <summary>
        ///  Property used in the getter setter to bind the value of IsSelected property.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // The early return means that assigning the current value raises no
                // PropertyChanged event.
                if (value == this._isSelected)
                {
                    return;
                }

                this._isSelected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }
        
        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        /// <summary>
        /// Sums Amount over all items, so an empty group totals 0.
        /// </summary>
        public decimal TotalAmount => this != null ? this.Sum(x => x.Amount) : decimal.Zero;

        public string FormattedTotalAmount => this.Currency.FormatValue(this.TotalAmount, this.NumberOfDigits);

        public bool AnyLineItemHasCreditInProgress => this.Any(x => x.IsInProgress);

        public bool AllLineItemsAreFullyCredited => this.All(x => x.IsFullyCredited);

        /// <summary>
        /// An empty group cannot be credited, because All is true on no items, which makes
        /// AllLineItemsAreFullyCredited true. A single uncredited item among fully credited ones
        /// still allows crediting, as long as no item is in progress.
        /// </summary>
        public bool CanCredit => !this.AnyLineItemHasCreditInProgress && !this.AllLineItemsAreFullyCredited;

        public bool AnyItemCantBeCreditedAutomatically => this.Any(x => !x.CanBeCreditedAutomatically);

        public bool AnyItemOlderThanTwoYears => this.Any(x => x.OlderThanTwoYears);
    }
}
