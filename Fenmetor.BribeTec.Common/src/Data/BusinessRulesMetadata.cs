/*
 * Holds the state for booking one service line, with its price and service versions and the ids of
 * its contact and company. Each editable field, such as the dates, times, quantity, prices, notes
 * and the credit limits, is wrapped in a BusinessRules of the field's type rather than stored as a
 * bare value. Related and credit-reason bookings are kept as lists of RelationshipBooking, and
 * MandatoryFee holds a single one. Flags mark short stays, direct sales and new-sale additions,
 * and the optional override dates can replace the start and end dates.
 */
using Fenmetor.BribeTec.Common.Data.Billing;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data
{
    public class BusinessRulesMetadata
    {
        public int Id { get; set; }
        public string Description { get; set; }

        public string ProductDescription { get; set; }

        public RelationshipBooking MandatoryFee { get; set; }
        public int ServiceId { get; set; }

        public int PriceVersion { get; set; }

        public int PriceId { get; set; }
        public int ServiceVersion { get; set; }

        public ItemType ItemType { get; set; }

        public bool Recurring { get; set; }

        public BusinessRules<DateTime?> StartDate { get; set; }

        public BusinessRules<DateTime?> EndDate { get; set; }

        public BusinessRules<TimeSpan?> StartTime { get; set; }

        public BusinessRules<TimeSpan?> EndTime { get; set; }

        public BusinessRules<bool?> MonthToMonth { get; set; }

        public BusinessRules<TimeSpan?> DeliveryTime { get; set; }

        public BusinessRules<double?> Quantity { get; set; }

        public BusinessRules<decimal?> UnitPrice { get; set; }

        public BusinessRules<decimal?> TotalPrice { get; set; }
        public BusinessRules<string> Notes { get; set; }

        public BusinessRules<string> ParkingInventory { get; set; }

        public BusinessRules<decimal?> SummedTotal { get; set; }

        public BusinessRules<decimal?> RemainingAmountCredit { get; set; }

        public BusinessRules<decimal?> MaximumQuantityCredit { get; set; }

        public BusinessRules<string> TelephoneExtensions { get; set; }

        /// <summary>
        /// Null until assigned, so callers need to handle a missing list and not only an empty one.
        /// </summary>
        public IEnumerable<RelationshipBooking> RelatedBookings { get; set; } = null;

        public IEnumerable<RelationshipBooking> CreditReasons { get; set; }

        public string ContactId { get; set; }

        public string ContactTitanId { get; set; }

        public string CompanyId { get; set; }

        public string CompanyTitanId { get; set; }

        public string ContactSelected { get; set; }

        public string ContactEmailSelected { get; set; }

        public int ProductVariantId { get; set; }

        public int RetainerMultiplier { get; set; }

        public bool AddNewSaleFlag { get; set; } = false;

        public bool IsShortStay { get; set; }
        public bool IsDirectSale { get; set; }
        public BusinessRules<DateTime?> LastBilledDate { get; set; }
        /// <summary>
        /// Both override dates are null by default, which means no override is set.
        /// </summary>
        public DateTime? OverrideStartDate { get; set; } = null;
        public DateTime? OverrideEndDate { get; set; } = null;
        public int CategoryId { get; set; }
    }
}
