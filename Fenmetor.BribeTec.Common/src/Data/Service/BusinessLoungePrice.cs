using Newtonsoft.Json;
using System;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// For information about Business Lounges, refer to this class.
    /// </summary>
    public class BusinessLoungePrice
    {
        /// <summary>
        /// Location Number.
        /// </summary>
        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }
        /// <summary>
        /// Business BusinessLounge Version.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }
        /// <summary>
        /// Service Id.
        /// </summary>
        [JsonProperty("serviceId")]
        public string ServiceId { get; set; }
        /// <summary>
        /// catalog Id.
        /// </summary>
        [JsonProperty("serviceCatalogueId")]
        public string ServiceCatalogueId { get; set; }
        /// <summary>
        /// Category Id.
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }
        /// <summary>
        /// Currency Id.
        /// </summary>
        [JsonProperty("currencyId")]
        public string CurrencyId { get; set; }
        /// <summary>
        /// Available from date.
        /// </summary>
        [JsonProperty("availableFrom")]
        public DateTime AvailableFrom { get; set; }
        /// <summary>
        /// Available until date.
        /// </summary>
        [JsonProperty("availableTo")]
        public DateTime AvailableTo { get; set; }
        /// <summary>
        /// Credit Limit.
        /// </summary>
        [JsonProperty("creditLimit")]
        public float CreditLimit { get; set; }
        /// <summary>
        /// Price in BusinessLounge Price.
        /// </summary>
        [JsonProperty("price")]
        public Price Price { get; set; }
        /// <summary>
        /// Product Configurations.
        /// </summary>
        [JsonProperty("productConfigurations")]
        public object[] ProductConfigurations { get; set; }
        /// <summary>
        /// BusinessLounge Options.
        /// </summary>
        [JsonProperty("options")]
        public Options Options { get; set; }
        /// <summary>
        /// Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Is Deleted.
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Create Date.
        /// </summary>
        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }
        
    }

    /// <summary>
    /// Value is a decimal, while Markup and EffectivePrice are floats; arithmetic that mixes them
    /// needs explicit casts and can lose precision.
    /// </summary>
    public class Price
    {
        /// <summary>
        /// Pricing Type Id.
        /// </summary>
        [JsonProperty("pricingTypeId")]
        public int PricingTypeId { get; set; }
        /// <summary>
        /// Value.
        /// </summary>
        [JsonProperty("value")]
        public decimal Value { get; set; }
        /// <summary>
        /// Pricing Unit Id.
        /// </summary>
        [JsonProperty("pricingUnitId")]
        public int PricingUnitId { get; set; }
        /// <summary>
        /// Markup.
        /// </summary>
        [JsonProperty("markup")]
        public float Markup { get; set; }
        /// <summary>
        /// Markup Unit Id.
        /// </summary>
        [JsonProperty("markupUnitId")]
        public int MarkupUnitId { get; set; }
        /// <summary>
        /// Volume Discounts.
        /// </summary>
        [JsonProperty("volumeDiscounts")]
        public object[] VolumeDiscounts { get; set; }
        /// <summary>
        /// Effective Price.
        /// </summary>
        [JsonProperty("effectivePrice")]
        public float EffectivePrice { get; set; }
    }
}
