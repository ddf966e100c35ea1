/*
 * Holds one booking for display and binding, built from a BookingDto by FromDto, which copies the
 * fields, splits each date into a time of day and sets fixed telephone length limits. Derived
 * read-only properties (status, host, capacity, price text, icon) are recomputed on every read
 * from the stored fields. Only IsSelected and SaleStatus raise change notifications, and a changed
 * SaleStatus also notifies IsHostCheckedIn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data
{
    public class Booking : ObservableObject
    {
        /// <summary>
        /// Renders a DateTime as 24-hour hours and minutes with a literal colon, so FromDto can
        /// parse it back as a TimeSpan; seconds are dropped, e.g. 14:37:59 becomes "14:37" and then
        /// 14:37:00.
        /// </summary>
        const string TimeFormat = @"HH\:mm";
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected; set => SetProperty(ref _isSelected, value);
        }
        private PublicKeyValuePair _saleStatus;

        public string Icon
        {
            get
            {
                // Any product type without its own case, including unknown values, gets the
                // meeting room icon.
                switch (ProductType)
                {
                    case ProductType.MeetingRoom:
                        return "thl-meeting-room";
                    case ProductType.DayCampus:
                        return "thl-office";
                    case ProductType.DayOffice:
                        return "thl-work-station";
                    default:
                        return "thl-meeting-room";
                }
            }
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        /// <summary>
        /// On a TimeSpan "hh" is the hours part, so the text reads like "Suite 4 (09:30 - 11:00)"
        /// with no AM/PM and no days.
        /// </summary>
        public string Description => $"{SubTitle} ({ActualStartTime:hh\\:mm} - {ActualEndTime:hh\\:mm})";

        public string BookingReference { get; set; }

        public string Host
        {
            get
            {
                // Takes the first visitor flagged as host; "-" is shown when there are no people,
                // no host, or the host has no name.
                var hostName = PresentedPeople?.FirstOrDefault(p => p.IsHost)?.Name;
                return string.IsNullOrEmpty(hostName) ? "-" : hostName;
            }
        }

        public bool CurrentCheckingInIsHost { get; set; }

        public DateTime Date { get; set; }

        public TimeSpan StartTime { get; set; }

        public DateTime StartDate { get; set; }

        public TimeSpan ActualStartTime { get; set; }

        public DateTime ActualStartDate { get; set; }

        public TimeSpan EndTime { get; set; }

        public DateTime EndDate { get; set; }

        public TimeSpan ActualEndTime { get; set; }

        public DateTime ActualEndDate { get; set; }

        public int PeopleExpected { get; set; }

        public ContactSearchResult HostContact { get; set; }

        public decimal Price { get; set; }

        public string FormattedPrice => CurrencyExtensions.FormatValue(Currency, Price, NumberOfDigits);

        public string RoomName { get; set; }

        public ProductType ProductType { get; set; }

        public string ProductTypeName { get; set; }

        public int InventoryId { get; set; }

        public InventoryDto Inventory { get; set; }

        public string InventoryDescription { get; set; }

        public string InventorySaleId { get; set; }

        public string TimeStamp { get; set; }

        public long CompanyId { get; set; }

        public string CompanyName { get; set; }

        public List<string> TelehponeExtensionsList { get; set; }

        public PublicKeyValuePair SaleStatus
        {
            get => _saleStatus; set
            {
                // IsHostCheckedIn is derived from SaleStatus, so it is notified only when
                // SetProperty reports a change; BookingStatus and the CurrentBookingStatus
                // properties get no notification here.
                if (SetProperty(ref _saleStatus, value))
                {
                    OnPropertyChanged(nameof(IsHostCheckedIn));
                }
            }
        }

        public string CurrencySimbol { get; set; }

        public BookingStatus BookingStatus
        {
            get
            {
                // A missing status or a non-numeric id gives Unknown; any numeric id is cast, so
                // "7" becomes (BookingStatus)7 whether or not the enum names it.
                if (Int32.TryParse(SaleStatus?.Id, out int status))
                {
                    return (BookingStatus)status;
                }

                return BookingStatus.Unknown;
            }
        }

        /// <summary>
        /// A checked-in host with no telephone extensions shows as "InProgress" instead of the raw
        /// status id; otherwise the id is passed through, null when there is no status.
        /// </summary>
        public string CurrentBookingStatus => IsHostCheckedIn && (TelehponeExtensionsList == null || !TelehponeExtensionsList.Any()) ? "InProgress" : SaleStatus?.Id;

        public string CurrentBookingStatusDescription => IsHostCheckedIn && (TelehponeExtensionsList == null || !TelehponeExtensionsList.Any()) ? "In Progress" : SaleStatus?.Description;

        /// <summary>
        /// Compares text, not numbers: the id must equal the enum value in plain decimal form, so
        /// "05" would not match 5.
        /// </summary>
        public bool IsHostCheckedIn => SaleStatus?.Id == ((int)BookingStatus.CheckedIn).ToString();

        public bool IsProvisional => SaleStatus?.Id == ((int)BookingStatus.Provisional).ToString();

        public string TelephoneExtension { get; set; }

        public int RoomType { get; set; }

        public int BookingPaymentMethodId { get; set; }

        public string ContactId { get; set; }

        public string HostContactId { get; set; }

        public string TitanHostContactId { get; set; }

        public string TitanContactId { get; set; }

        public string CurrencyCode { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        public string ContactName { get; set; }

        public bool IsVideoConferenceBooking { get; set; }

        public bool IsAgentBooking { get; set; }

        public bool IsFreeVisit { get; set; }

        public int BookingAction { get; set; }

        public string CentreNotes { get; set; }

        public string ClientNotes { get; set; }

        /// <summary>
        /// Per-product people cap: meeting rooms effectively unlimited at 9999, day offices 2, day
        /// campus and any other type 1.
        /// </summary>
        public int MaxExpectedNumberOfPeople
        {
            get
            {
                int maxNumberOfPeopleForRoomType = 1;
                switch (ProductType)
                {
                    case ProductType.MeetingRoom:
                        maxNumberOfPeopleForRoomType = 9999;
                        break;
                    case ProductType.DayOffice:
                        maxNumberOfPeopleForRoomType = 2;
                        break;
                    case ProductType.DayCampus:
                        maxNumberOfPeopleForRoomType = 1;
                        break;
                    default:
                        break;
                }

                return maxNumberOfPeopleForRoomType;
            }
        }

        /// <summary>
        /// Uses MaxDelegates of the first inventory configuration for this product type, falling
        /// back to the product cap when the inventory, its configurations or a match is absent.
        /// </summary>
        public int InventoryCapacity => Inventory?.Configurations?.FirstOrDefault(x => x.ProductTypeId == (int)ProductType)?.MaxDelegates ?? MaxExpectedNumberOfPeople;

        /// <summary>
        /// The product cap always wins when lower, e.g. a day office configured for 6 delegates
        /// gives min(6, 2) = 2, while a meeting room configured for 12 gives 12.
        /// </summary>
        public int Capacity => Math.Min(InventoryCapacity, MaxExpectedNumberOfPeople);

        public int MaxTelephoneNumberLength { get; set; }

        public int MinTelephoneNumberLength { get; set; }

        public ObservableCollection<Visitor> PresentedPeople { get; set; }

        public ObservableCollection<AccountNote> Comments { get; set; }

        /// <summary>
        /// Both comparers look only at time of day, so bookings on different dates with the same
        /// start time compare equal; this one orders by ascending StartTime, the next by
        /// descending.
        /// </summary>
        public static int SortNewToOld(Booking newBooking, Booking oldBooking) => TimeSpan.Compare(newBooking.StartTime, oldBooking.StartTime);

        public static int SortOldToNew(Booking newBooking, Booking oldBooking) => TimeSpan.Compare(oldBooking.StartTime, newBooking.StartTime);

        public static Booking FromDto(BookingDto dtoBooking)
        {
            // A null DTO maps to a null booking instead of an empty one.
            if (dtoBooking == null)
            {
                return null;
            }

            // Title and CompanyName both take the company name, SubTitle and InventoryDescription
            // both take the inventory description, and Date keeps the full start DateTime
            // including its time.
            var booking = new Booking
            {
                CompanyId = dtoBooking.CompanyId,
                ProductType = (ProductType)dtoBooking.ProductTypeId,
                ProductTypeName = dtoBooking.ProductTypeName?.Description,
                RoomType = dtoBooking.ProductTypeId,
                RoomName = dtoBooking.ProductName,
                ContactId = dtoBooking.ContactId,
                SaleStatus = dtoBooking.SaleStatusType,
                HostContactId = dtoBooking.HostContactId,
                ContactName = dtoBooking.ContactName,
                TitanContactId = dtoBooking.TitanContactId,
                TitanHostContactId = dtoBooking.TitanHostContactId,
                StartDate = dtoBooking.StartDate,
                ActualStartDate = dtoBooking.StartDateActual,
                EndDate = dtoBooking.EndDate,
                ActualEndDate = dtoBooking.EndDateActual,
                CurrencyCode = dtoBooking.CurrencyCode,
                Title = dtoBooking.CompanyName,
                CompanyName = dtoBooking.CompanyName,
                SubTitle = dtoBooking.InventoryDescription,
                InventoryId = dtoBooking.InventoryId,
                InventoryDescription = dtoBooking.InventoryDescription,
                CurrencySimbol = dtoBooking.CurrencySimbol,
                InventorySaleId = dtoBooking.InventorySaleId,
                TimeStamp = dtoBooking.TimeStamp,
                CentreNotes = dtoBooking.CentreNotes,
                ClientNotes = dtoBooking.ClientNotes,
                TelehponeExtensionsList = dtoBooking.TelephoneExtensions.ToList(),
                BookingAction = dtoBooking.OutstandingActionRequestTypeId,
                BookingPaymentMethodId = dtoBooking.BookingPaymentMethodId,
                PeopleExpected = dtoBooking.NumberOfOccupants,
                BookingReference = dtoBooking.SaleId,
                Id = dtoBooking.Id,
                Date = dtoBooking.StartDate,
            };

            // Each date is formatted to "HH:mm" and parsed back to get its time of day to the
            // minute; a failed parse leaves TimeSpan.Zero. The Actual times come from the actual
            // dates, not the booked ones.
            TimeSpan.TryParse(dtoBooking.EndDate.ToString(TimeFormat), out TimeSpan endTime);
            TimeSpan.TryParse(dtoBooking.StartDate.ToString(TimeFormat), out TimeSpan startTime);
            TimeSpan.TryParse(dtoBooking.StartDateActual.ToString(TimeFormat), out TimeSpan startTimeActual);
            TimeSpan.TryParse(dtoBooking.EndDateActual.ToString(TimeFormat), out TimeSpan endTimeActual);
            booking.StartTime = startTime;
            booking.EndTime = endTime;
            booking.ActualStartTime = startTimeActual;
            booking.ActualEndTime = endTimeActual;

            // With no options the three flags keep their default of false.
            if (dtoBooking.Options != null)
            {
                booking.IsVideoConferenceBooking = dtoBooking.Options.HasVideoConferencing;
                booking.IsAgentBooking = dtoBooking.Options.IsAgent;
                booking.IsFreeVisit = dtoBooking.Options.IsFreeVisit;
            }

            booking.Price = dtoBooking.Price;
            // Telephone number limits are fixed at 3 to 13 characters for every booking, not read
            // from the DTO.
            booking.MaxTelephoneNumberLength = 13;
            booking.MinTelephoneNumberLength = 3;
            return booking;
        }
    }
}
