using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// For information about Bookings, refer to the BookingDto class.
    /// </summary>
    public class BookingDto
    {
        /// <summary>
        /// Unique id for the booking.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Timestamp of last edit attempt.
        /// </summary>
        [JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// Links to other resources.
        /// </summary>
        [JsonProperty("links")]
        public IEnumerable<Link> Links { get; set; }

        /// <summary>
        /// External Reference Ids
        /// </summary>
        [JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }

        /// <summary>
        /// Specifies whether the booking is a pencil or definite booking.
        /// </summary>
        [Reference("SaleStatus", "SaleStatusType")]
        [JsonProperty("saleStatus")]
        public string SaleStatus { get; set; }

        /// <summary>
        /// Optional sale end type for the booking.
        /// </summary>
        [JsonProperty("endSaleType")]
        public string EndSaleType { get; set; }

        /// <summary>
        /// Decimal formatted price. ##.00
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Name of the inventory that has been allocated to the booking.
        /// </summary>
        [JsonProperty("inventoryDescription")]
        public string InventoryDescription { get; set; }

        /// <summary>
        /// Unique id for the allocated inventory.
        /// </summary>
        [JsonProperty("inventoryId")]
        public int InventoryId { get; set; }

        /// <summary>
        /// Start date of the booking.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date of the booking.
        /// </summary>
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The client's actual start time for the booking.
        /// </summary>
        [JsonProperty("startDateActual")]
        public DateTime StartDateActual { get; set; }

        /// <summary>
        /// The client's actual end time for the booking.
        /// </summary>
        [JsonProperty("endDateActual")]
        public DateTime EndDateActual { get; set; }

        /// <summary>
        /// The start date for the renewed agreement.
        /// </summary>
        [JsonProperty("renewalStartDate")]
        public DateTime? RenewalStartDate { get; set; }

        /// <summary>
        /// The end date for the renewed agreement.
        /// </summary>
        [JsonProperty("renewalEndDate")]
        public DateTime? RenewalEndDate { get; set; }

        /// <summary>
        /// A missing field deserialises to 0, so 0 cannot be told apart from an absent status.
        /// </summary>
        [JsonProperty("renewalStatusId")]
        public int RenewalStatusId {get; set;}

        /// <summary>
        /// Three letter ISO 4217 code for the currency.
        /// </summary>
        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// The unique id for the client account.
        /// </summary>
        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        /// <summary>
        /// The frequency of the invoice run for this booking.
        /// </summary>
        [JsonProperty("invoiceFrequency")]
        public int InvoiceFrequency { get; set; }

        /// <summary>
        /// Indicates whether this agreement is a month to month agreement.
        /// </summary>
        [JsonProperty("isMonthToMonthAgreement")]
        public bool IsMonthToMonthAgreement { get; set; }

        /// <summary>
        /// The id for the payment method that has been used to fulfill the booking.
        /// </summary>
        [Reference("PaymentMethod", "PaymentMethod")]
        [JsonProperty("paymentMethodId")]
        public string PaymentMethodId { get; set; }

        /// <summary>
        /// Indicates if out of hours support has been requested.
        /// </summary>
        [JsonProperty("isOutOfHours")]
        public bool IsOutOfHours { get; set; }

        /// <summary>
        /// The action required.
        /// </summary>
        [JsonProperty("outstandingActionRequestTypeId")]
        public int OutstandingActionRequestTypeId { get; set; }

        /// <summary>
        /// The frequency of the renewal. i.e. monthly, ongoing or every 3 months
        /// </summary>
        [JsonProperty("renewalPeriod")]
        public string RenewalPeriod { get; set; }

        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }

        [JsonProperty("productVariantId")]
        public int ProductVariantId { get; set; }

        [JsonProperty("retainerMultiplier")]
        public int RetainerMultiplier { get; set; }

        /// <summary>
        /// The Reference attribute ties this id to the ProductTypeName property, which is ignored
        /// for JSON.
        /// </summary>
        [JsonProperty("productTypeId")]
        [Reference("ProductType", "ProductTypeName")]
        public int ProductTypeId { get; set; }

        [JsonIgnore]
        public PublicKeyValuePair ProductTypeName { get; set; }

        [JsonProperty("telephoneExtensions")]
        public IEnumerable<string> TelephoneExtensions { get; set; }

        [JsonProperty("extendedData")]
        public IEnumerable<KeyValueData> ExtendedData { get; set; }

        [JsonProperty("options")]
        public OptionDto Options { get; set; }

        [JsonProperty("bookingPaymentMethodId")]
        public int BookingPaymentMethodId { get; set; }

        [JsonProperty("inventoryConfigurationTypeId")]
        public int InventoryConfigurationTypeId { get; set; }

        /// <summary>
        /// These properties have no JsonProperty attribute, so they serialise and deserialise under
        /// their C# names.
        /// </summary>
        public string ContactName { get; set; }
        public string ContactId { get; set; }
        public string HostContactId { get; set; }
        public string CompanyName { get; set; }
        public string ProductName { get; set; }
        public PublicKeyValuePair PaymentMethod { get; set; }
        public PublicKeyValuePair SaleStatusType { get; set; }
        /// <summary>
        /// The spelling is part of the default JSON name, so renaming it changes the wire field.
        /// </summary>
        public string CurrencySimbol { get; set; }

        /// <summary>
        /// Returns an empty string when there is no match; TitanContactId and TitanHostContactId
        /// below return null instead.
        /// </summary>
        [JsonIgnore]
        public string InventorySaleId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/InventorySale/InventorySaleID")?.Identifier ?? string.Empty;

        /// <summary>
        /// Returns 0 when the list is null, when no entry matches, or when the identifier is not a
        /// valid long; TryParse leaves the out value at 0 on failure.
        /// </summary>
        [JsonIgnore]
        public long CompanyId
        {
            get
            {
                if (ExternalReferenceIds == null)
                {
                    return 0;
                }

                // An identifier of "123" gives 123, while "abc" or a null identifier gives 0.
                long.TryParse(ExternalReferenceIds.FirstOrDefault(e => e.SystemName == "Titan/Company/CompanyID")?.Identifier, out long parsedValue);

                return parsedValue;
            }
        }

        [JsonIgnore]
        public string TitanContactId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Contact/ContactID")?.Identifier;

        [JsonIgnore]
        public string TitanHostContactId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Sale/HostContactID")?.Identifier;

        [JsonIgnore]
        public string SaleId => ExternalReferenceIds?.FirstOrDefault(e => e.SystemName == "Titan/Booking/SaleID")?.Identifier ?? string.Empty;

        /// <summary>
        /// Same rules as CompanyId: a missing list, a missing key or a value that is not an int all
        /// give 0; for example "3" gives 3.
        /// </summary>
        [JsonIgnore]
        public int NumberOfOccupants
        {
            get
            {
                if (ExtendedData == null)
                {
                    return 0;
                }

                int.TryParse(ExtendedData.FirstOrDefault(e => e.Key == "NumberOfOccupants")?.Value, out int parsedValue);

                return parsedValue;
            }
        }

        /// <summary>
        /// All the lookups below take the first entry with a matching key and return null when
        /// there is none.
        /// </summary>
        [JsonIgnore]
        public string OpportunityId => ExtendedData?.FirstOrDefault(e => e.Key == "OpportunityId")?.Value;

        [JsonIgnore]
        public string PreviousBookingId => ExtendedData?.FirstOrDefault(e => e.Key == "PreviousBookingId")?.Value;

        [JsonIgnore]
        public string ClientNotes => ExtendedData?.FirstOrDefault(e => e.Key == "ClientNotes")?.Value;

        [JsonIgnore]
        public string CentreNotes => ExtendedData?.FirstOrDefault(e => e.Key == "CentreNotes")?.Value;

        [JsonIgnore]
        public string InventoryUsageId => ExtendedData?.FirstOrDefault(e => e.Key == "InventoryUsageId")?.Value;
    }

    /// <summary>
    /// Filter values for booking queries; the dates are plain strings and are sent without any
    /// formatting.
    /// </summary>
    public class BookingExtendedDto
    {
        public IEnumerable<int> LocationNumbers { get; set; }
        public IEnumerable<int> ProductTypeIds { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
    internal class BookingTerminationAttachmentDto
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
