/*
 * SaleItem is a bindable model of one sale line that is converted from and back to a SaleItemDto.
 * FromDto copies the DTO fields, turns the category id into an int and the service id into a
 * string, and rewrites the start and end dates in the configured date format. ToDto reverses the
 * mapping. TotalAmount uses the forward charges total when it is nonzero and otherwise the ex-tax
 * price. IsSelected is the only property set through SetProperty, and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Fenmetor.BribeTec.Common.Util;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data
{
    public class SaleItem : ObservableObject, ICloneable
    {
        /// <summary>
        /// Backing field for IsSelected, which is written through SetProperty.
        /// </summary>
        private bool _isSelected;

        public string Id { get; set; }
        public int CategoryId { get; set; }
        public string CategoryTitle { get; set; }
        public string ServiceId { get; set; }
        public int ServiceVersion { get; set; }
        public string Title { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string Icon { get; set; }
        public int BookingId { get; set; }
        public Booking Booking { get; set; }
        public bool IsRecurring { get; set; }
        public string TimeStamp { get; set; }
        public bool CanDelete { get; set; }
        public bool CanEdit { get; set; }
        public bool IsInventoryFee { get; set; }
        public decimal TotalPriceExTax { get; set; }
        public IEnumerable<ForwardCharge> ForwardCharges { get; set; }
        public DataVersion Version { get; set; }
        public Currency Currency { get; set; }
        public int NumberOfDigits { get; set; }
        /// <summary>
        /// A null ForwardCharges collection yields zero instead of throwing.
        /// </summary>
        public decimal ForwardChargesTotalAmount => ForwardCharges?.Sum(x => x.TotalAmount) ?? decimal.Zero;
        /// <summary>
        /// Only a positive BookingAction counts, so zero or negative values leave this false unless
        /// the Version is Transient.
        /// </summary>
        public bool IsTransientOrActionInProgress => Version == DataVersion.Transient || BookingAction > 0;
        public int BookingAction { get; set; }

        public decimal TotalAmount
        {
            // Charges summing to 30 with a TotalPriceExTax of 50 give 30. No charges, or charges
            // that cancel out such as 10 and -10, fall back to 50.
            get { return ForwardChargesTotalAmount != decimal.Zero ? ForwardChargesTotalAmount : TotalPriceExTax; }
        }
        public string FormattedTotalAmount => Currency.FormatValue(TotalAmount, NumberOfDigits);
        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.SetProperty(ref _isSelected, value); }
        }
        /// <summary>
        /// A null source returns null. The format source is used only when a date parses.
        /// </summary>
        public static SaleItem FromDto(SaleItemDto source, IFormatSource dateTimeFormatSource)
        {
            if (source == null)
            {
                return null;
            }

            var item = new SaleItem();
            item.Id = source.Id;
            item.CategoryTitle = source.ServiceCategoryName;
            // int.Parse throws when ServiceCategoryId is null or not numeric.
            item.CategoryId = int.Parse(source.ServiceCategoryId);
            item.Title = source.ServiceName;
            // A null provider means the current culture is used for parsing. AdjustToUniversal
            // converts the value to UTC before formatting. An unparsable or missing date leaves
            // StartDate null instead of failing.
            if (DateTime.TryParse(source.StartDate, null, DateTimeStyles.AdjustToUniversal, out var startDate))
            {
                item.StartDate = startDate.ToString(dateTimeFormatSource.GetFormat(DateTimeFormats.Date));
            }
            if (DateTime.TryParse(source.EndDate, null, DateTimeStyles.AdjustToUniversal, out var endDate))
            {
                item.EndDate = endDate.ToString(dateTimeFormatSource.GetFormat(DateTimeFormats.Date));
            }
            item.Icon = "thl-billing";
            // A missing Options object makes all three flags false.
            item.CanDelete = source.Options?.CanDelete ?? false;
            item.CanEdit = source.Options?.CanEdit ?? false;
            item.IsInventoryFee = source.Options?.IsInventoryFee ?? false;
            item.IsRecurring = source.IsRecurring;
            item.BookingId = source.BookingId;
            item.ServiceId = source.ServiceId.ToString();
            item.ServiceVersion = source.ServiceVersion;
            item.TimeStamp = source.TimeStamp;
            item.TotalPriceExTax = source.TotalPriceExTax;
            // Select is deferred, so each enumeration of ForwardCharges, including each read of
            // ForwardChargesTotalAmount, runs ForwardCharge.FromDto again over the DTO's charges.
            item.ForwardCharges = source.ForwardCharges?.Select(ForwardCharge.FromDto);
            item.Version = source.Version;
            item.BookingLocationNumber = source.BookingLocationNumber;
            item.AccountId = source.AccountId;
            item.Quantity = source.Quantity;
            item.UnitPriceExTax = source.UnitPriceExTax;
            item.Comments = source.Comments;
            item.PriceVersion = source.PriceVersion;
            item.ContactId = source.ContactId;
            item.Email = source.Email;
            item.ExternalReferenceIds = source.ExternalReferenceIds;
            item.DeliveryTime = source.DeliveryTime;
            return item;
        }

        /// <summary>
        /// Icon, CanDelete, CanEdit, IsInventoryFee, ForwardCharges, Currency, NumberOfDigits,
        /// Booking, BookingAction and IsSelected are not written to the DTO. StartDate and EndDate
        /// go back in the display format that FromDto produced.
        /// </summary>
        public SaleItemDto ToDto()
        {
            var dto = new SaleItemDto();

            dto.Id = Id;
            dto.ServiceCategoryName = CategoryTitle;
            dto.ServiceCategoryId = CategoryId.ToString();
            dto.ServiceName = Title;
            dto.StartDate = StartDate;
            dto.EndDate = EndDate;
            dto.IsRecurring = IsRecurring;
            dto.BookingId = BookingId;
            // int.Parse throws when ServiceId is null or not numeric.
            dto.ServiceId = int.Parse(ServiceId);
            dto.ServiceVersion = ServiceVersion;
            dto.TimeStamp = TimeStamp;
            dto.TotalPriceExTax = TotalPriceExTax;
            dto.Version = Version;
            dto.BookingLocationNumber = BookingLocationNumber;
            dto.AccountId = AccountId;
            dto.Quantity = Quantity;
            dto.UnitPriceExTax = UnitPriceExTax;
            dto.Comments = Comments;
            dto.PriceVersion = PriceVersion;
            dto.ContactId = ContactId;
            dto.Email = Email;
            dto.ExternalReferenceIds = ExternalReferenceIds;
            dto.DeliveryTime = DeliveryTime;

            return dto;
        }

        public object Clone()
        {
            // The copy is shallow: Booking, Currency, ForwardCharges and ExternalReferenceIds stay
            // shared with the original.
            return MemberwiseClone();
        }
        public int BookingLocationNumber { get; set; }
        public string AccountId { get; set; }
        public double Quantity { get; set; }
        public decimal UnitPriceExTax { get; set; }
        public string Comments { get; set; }
        public int PriceVersion { get; set; }
        public string ContactId { get; set; }
        public string Email { get; set; }
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }
        public string DeliveryTime { get; set; }
    }

}
