/*
 * Groups sale items as an observable collection carrying category metadata, a total computed over
 * the items, and a selection flag. The total is formatted through Currency.FormatValue with
 * NumberOfDigits decimal places.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data
{
    public class SaleItemCategory : ObservableCollection<SaleItem>
    {
        public int CategoryId { get; set; }

        public string CategoryTitle { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }

        public System.DateTime DateTime { get; set; }

        public bool CanDelete { get; set; }

        public bool CanEdit { get; set; }

        public bool IsRecurring { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        /// <summary>
        /// Sums each item's TotalAmount on every read; for example, items of 10.50 and 4.25 give
        /// 14.75. No PropertyChanged is raised for it when items are added, removed or changed.
        /// </summary>
        public decimal TotalAmount => this.Any() ? this.Sum(x => x.TotalAmount) : decimal.Zero;

        public string FormattedTotalAmount => Currency.FormatValue(TotalAmount, NumberOfDigits);

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Raises only on an actual change, using the collection's own protected
                // OnPropertyChanged. Listeners to Count and indexer changes therefore also receive
                // IsSelected.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSelected)));
                }
            }
        }
    }
}
