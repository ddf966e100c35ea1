/*
 * Turns a service category into an observable collection of its billing items that also carries
 * the category's own details. Amount is summed from the items on every read and raises no change
 * notification of its own. IsSelected raises PropertyChanged only when its value actually changes.
 * Neither FromDto nor CopyWithoutItems copies items, so both return an empty category that callers
 * fill.
 */
using Fenmetor.BribeTec.Common.Data.Service;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data
{
    public class BillingServiceCategory : ObservableCollection<BillingServiceItem>
    {
        private bool _isSelected;

        public int Id { get; set; }

        public string Icon { get; set; }

        public string Title { get; set; }

        public DateTime CreateDate { get; set; }

        public bool IsDeleted { get; set; }

        public decimal Amount => this.Sum(x => x.Amount);

        public bool IsSelected
        {
            get => this._isSelected;

            set
            {
                if (value == this._isSelected)
                    return;

                this._isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSelected)));
            }
        }

        /// <summary>
        /// Returns null for a null DTO, gives every category the same fixed icon, and leaves
        /// IsSelected false.
        /// </summary>
        public static BillingServiceCategory FromDto(ServiceCategory serviceCategory)
        {
            if (serviceCategory == null)
                return null;

            return new BillingServiceCategory
            {
                Title = serviceCategory.Name,
                Id = serviceCategory.Id,
                Icon = "thl-billing",
                IsDeleted = serviceCategory.IsDeleted,
                CreateDate = serviceCategory.CreateDate,
            };
        }
    }

    public static class BillingServiceCategoryExtensions
    {
        /// <summary>
        /// Returns a copy of a <see cref="BillingServiceCategory"/>, 
        /// without copying items within the <see cref="ObservableCollection{BillingServiceItem}"/>.
        /// </summary>
        public static BillingServiceCategory CopyWithoutItems(this BillingServiceCategory source)
        {
            if (source == null)
                return null;

            return new BillingServiceCategory
            {
                Title = source.Title,
                Id = source.Id,
                Icon = source.Icon,
                IsDeleted = source.IsDeleted,
                CreateDate = source.CreateDate,
                IsSelected = source.IsSelected,
            };
        }
    }
}
