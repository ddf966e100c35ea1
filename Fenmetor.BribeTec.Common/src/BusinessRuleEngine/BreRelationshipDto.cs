/*
 * Describes one item related to a template as it is read from or written to JSON. It holds
 * selection and mandatory flags, a date range, category, quantity, pricing in both string and
 * decimal form, credit details, commission tiers and onSelect events. A second region adds sale
 * workflow fields: per-product configurations, term limits, variant, price, currency and location
 * offers. StartDate, EndDate, ProductTypeId and CreditMethodId are non-nullable value types, so a
 * key absent from the JSON leaves them at DateTime.MinValue or 0. The decimal? and int? members
 * stay null instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreRelationshipDto
    {
        [JsonProperty("relationshipType")]
        public string RelationshipType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isSelected")]
        public bool IsSelected { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("externalReferenceIds")]
        public IEnumerable<BreExternalReferenceDto> ExternalReferenceIds { get; set; }

        [JsonProperty("mandatory")]
        public bool Mandatory { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("recurringTypeId")]
        public string RecurringTypeId { get; set; }

        /// <summary>
        /// Typed as object, so the deserializer keeps whatever JSON value arrives in a runtime type
        /// of its choosing. Callers must check that type before using the value.
        /// </summary>
        [JsonProperty("quantity")]
        public object Quantity { get; set; }

        [JsonProperty("pricing")]
        public BreRelationshipPricingDto Pricing { get; set; }

        [JsonProperty("productTypeId")]
        public int ProductTypeId { get; set; }

        [JsonProperty("events")]
        public BreEventsDto Events { get; set; }

        [JsonProperty("totalPriceExTax")]
        public decimal? TotalPriceExTax { get; set; }

        [JsonProperty("unictPriceExTax")]
        public decimal? UnictPriceExTax { get; set; }

        [JsonProperty("creditReasonId")]
        public string CreditReasonId { get; set; }

        [JsonProperty("creditReasonName")]
        public string CreditReasonName { get; set; }

        [JsonProperty("creditMethodId")]
        public int CreditMethodId { get; set; }

        [JsonProperty("confirmationType")]
        public string ConfirmationType { get; set; }

        /// <summary>
        /// The property name differs from its JSON key "tierPrices", so serialized output uses
        /// "tierPrices", not CommissionTiers.
        /// </summary>
        [JsonProperty("tierPrices")]
        public IEnumerable<BreTierPriceDto> CommissionTiers { get; set; }

        #region Additional parameters for sale workflow

        /// <summary>
        /// JSON object keys are strings, so the deserializer converts each key to an int. A key
        /// that is not an integer makes deserialization fail.
        /// </summary>
        [JsonProperty("productOsaConfigurations")]
        public Dictionary<int, OsaConfigurationDto> ProductOsaConfigurations { get; set; }

        [JsonProperty("minTermInMonths")]
        public int? MinTermInMonths { get; set; }

        [JsonProperty("maxTermInMonths")]
        public int? MaxTermInMonths { get; set; }

        [JsonProperty("productVariantId")]
        public int? ProductVariantId { get; set; }

        [JsonProperty("productTypeName")]
        public string ProductTypeName { get; set; }
        [JsonProperty("productVariantName")]
        public string ProductVariantName { get; set; }
        [JsonProperty("price")]
        public decimal? Price { get; set; }

        [JsonProperty("currency")]
        public Currency Currency { get; set; }

        [JsonProperty("currencyFormatting")]
        public string CurrencyFormatting { get; set; }

        [JsonProperty("locationOffers")]
        public IEnumerable<LocationOfferDto> LocationOffers { get; set; }

        #endregion Additional parameters for sale workflow
    }
}
