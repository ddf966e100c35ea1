/*
 * Selectable, observable billing entry for one service item, tagged with its category and booking.
 * FromDto fills only the catalogue fields; Amount, Date, BookingId, CategoryTitle and the
 * editability flags keep their defaults.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    public class BillingServiceItem : ObservableObject
    {
        private bool _isSelected;

        public string Title { get; set; }

        public string CategoryTitle { get; set; }

        public string Id { get; set; }

        public string CategoryId { get; set; }
        public string BookingId { get; set; }

        public string Icon { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public DateTime CreateDate { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsInventory { get; set; } = false;

        public bool IsEditable { get; set; }

        public bool IsRecurring { get; set; }

        public bool IsSelected
        {
            get => this._isSelected;

            set
                => SetProperty(ref this._isSelected, value);
        }

        /// <summary>
        /// Returns null for a null DTO; every item gets the same fixed icon, and IsRecurring is
        /// false when the item has no Options.
        /// </summary>
        public static BillingServiceItem FromDto(Fenmetor.BribeTec.Common.Data.Service.ServiceItem serviceItem)
        {
            if (serviceItem == null)
                return null;

            return new BillingServiceItem
            {
                Title = serviceItem.Name,
                Id = serviceItem.Id,
                CategoryId = serviceItem.CategoryId,
                Icon = "thl-users-questionmark",
                IsDeleted = serviceItem.IsDeleted,
                CreateDate = serviceItem.CreateDate,
                IsRecurring = serviceItem.Options?.IsRecurring ?? false,
            };
        }
    }
}
