/*
 * Builds client-side business-rule metadata from a remote DTO. Each named UI field becomes a typed
 * rule, and the relationships are split into bookings, credit reasons, a selected booking and a
 * mandatory fee. String identifiers are parsed to integers. A null DTO returns a
 * default-constructed metadata object.
 */
namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.Billing;
    using Fenmetor.BribeTec.Common.Data.Service;

    public static class BuildMetadata
    {
        /// <summary>
        /// serviceVersion defaults to 0. A null productTypes marks every related booking as
        /// long-term and leaves IsShortStay false.
        /// </summary>
        public static BusinessRulesMetadata CreateMetadata(BusinessRulesMetadataDto remoteData, bool addSaleItem,
            bool edit, IEnumerable<ProductTypeStaticReference> productTypes, int serviceVersion = default(int))
        {
            var metaData = new BusinessRulesMetadata();

            if (remoteData != null)
            {
                if (remoteData.UiFieldDto != null)
                {
                    // Null entries are dropped. This Where is lazy, so each FirstOrDefault below
                    // enumerates the list again, and a field name that is absent hands null to
                    // FromDto.
                    var uiFieldDtos = remoteData.UiFieldDto.Where(f => f != null);

                    metaData.StartDate =
                        BusinessRules<DateTime?>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "StartDate"), edit);
                    metaData.EndDate =
                        BusinessRules<DateTime?>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "EndDate"), edit);
                    metaData.MonthToMonth = BusinessRules<bool?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "MonthToMonth"), edit);
                    metaData.DeliveryTime = BusinessRules<TimeSpan?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "DeliveryTime"), edit);
                    metaData.Quantity =
                        BusinessRules<double?>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "Quantity"), edit);
                    metaData.UnitPrice =
                        BusinessRules<decimal?>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "UnitPrice"), edit);
                    metaData.TotalPrice =
                        BusinessRules<decimal?>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "TotalPrice"), edit);
                    metaData.Notes =
                        BusinessRules<string>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "Notes"), edit);
                    metaData.LastBilledDate = BusinessRules<DateTime?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "LastBilledDate"), edit);
                    metaData.ParkingInventory =
                        BusinessRules<string>.FromDto(uiFieldDtos.FirstOrDefault(f => f.Name == "Inventory"), edit);
                    // These three fields and TelephoneExtension receive the inverted flag, edit ==
                    // false, while every other field receives edit as given.
                    metaData.RemainingAmountCredit = BusinessRules<decimal?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "RemainingAmountCredit"), edit == false);
                    metaData.MaximumQuantityCredit = BusinessRules<decimal?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "MaximumQuantityCredit"), edit == false);
                    metaData.SummedTotal = BusinessRules<decimal?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "SummedTotal"), edit == false);

                    metaData.EndTime = BusinessRules<TimeSpan?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "EndTime"), edit);
                    metaData.StartTime = BusinessRules<TimeSpan?>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "StartTime"), edit);

                    metaData.TelephoneExtensions = BusinessRules<string>.FromDto(
                        uiFieldDtos.FirstOrDefault(f => f.Name == "TelephoneExtension"), edit == false);

                    // RetainerMultiplier and ProductVariantId are set only when the Inventory rule
                    // is non-null. A missing field or non-numeric text still assigns 0, since
                    // TryParse's out value is used either way; for example, "abc" gives 0.
                    if (metaData.ParkingInventory != null)
                    {
                        int.TryParse(uiFieldDtos.FirstOrDefault(f => f?.Name == "RetainerMultiplier")?.EditValue?.Value,
                            out int multiplier);
                        int.TryParse(uiFieldDtos.FirstOrDefault(f => f?.Name == "ProductVariantId")?.EditValue?.Value,
                            out int variantId);
                        metaData.RetainerMultiplier = multiplier;
                        metaData.ProductVariantId = variantId;
                    }
                }

                // Both filters stay null when Relationships is null. Relationships of type Booking
                // and of type Sale both count as bookings.
                metaData.RelatedBookings = remoteData.Relationships?.Where(x =>
                    x.RelationshipType == "Booking" || x.RelationshipType == "Sale");
                metaData.CreditReasons =
                    remoteData.Relationships?.Where(x => x.RelationshipType == "CreditReason");

                if (metaData.RelatedBookings != null)
                {
                    // The loop sets IsLongTerm on the relationship objects themselves, so the flag
                    // is visible on every later enumeration of RelatedBookings.
                    foreach (var booking in metaData.RelatedBookings)
                    {
                        // ProductTypeId is compared as text against the string Id, so 12 matches
                        // "12". An unknown product type or missing Options defaults to long-term.
                        booking.IsLongTerm =
                            productTypes?.FirstOrDefault(productType =>
                                productType.Id == booking.ProductTypeId.ToString())?.Options?.IsLongTerm ?? true;
                    }

                    // IsDirectSale uses an ordinal, case-sensitive match on "Direct" anywhere in a
                    // booking's Name.
                    metaData.IsDirectSale = metaData.RelatedBookings.Any(x => x.Name.Contains("Direct"));
                }

                // The selected relationship is searched among all relationships, not just
                // bookings. IsShortStay is set only when its product type explicitly has
                // IsLongTerm false, so a missing Options leaves it false.
                var selectedBooking =
                    remoteData.Relationships?.FirstOrDefault(x => x.IsSelected.Equals(true));
                if (selectedBooking != null && productTypes != null && productTypes.Any(x =>
                        x.Id == selectedBooking.ProductTypeId.ToString() &&
                        x.Options?.IsLongTerm == false))
                {
                    metaData.IsShortStay = true;
                }

                metaData.Description = remoteData.Definition?.Name;
                metaData.ProductDescription = remoteData.Definition?.CategoryName;

                // Always overwrite the service id with the remote definition id
                int.TryParse(remoteData.Definition?.Id, out int serviceId);
                // A missing or non-numeric definition id yields 0 here.
                metaData.ServiceId = serviceId;
                metaData.AddNewSaleFlag = addSaleItem;
                metaData.ServiceVersion = serviceVersion;

                // Unlike ServiceId, the category, price version and price id are assigned only
                // when parsing succeeds, so bad text leaves their defaults.
                if (int.TryParse(remoteData.CategoryId, out int categoryId))
                {
                    metaData.CategoryId = categoryId;
                }

                if (int.TryParse(remoteData.ServicePriceVersion, out int priceVersion))
                {
                    metaData.PriceVersion = priceVersion;
                }

                if (int.TryParse(remoteData.ServicePriceId, out int priceId))
                {
                    metaData.PriceId = priceId;
                }

                //determine recurring
                metaData.Recurring = remoteData.Definition?.RecurringTypeId == "Recurring";

                //determine mandatory fee
                var mandatoryFee = remoteData.Relationships?.FirstOrDefault(x => x.Mandatory.Equals(true));
                // Only the first relationship with Mandatory true is taken. With none,
                // MandatoryFee keeps its default.
                if (mandatoryFee != null)
                {
                    metaData.MandatoryFee = mandatoryFee;
                }
            }

            return metaData;
        }
    }
}
