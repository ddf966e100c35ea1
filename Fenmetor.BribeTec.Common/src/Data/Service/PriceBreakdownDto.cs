/*
 * One priced line read from JSON. It gives each amount three ways (excluding tax, including tax,
 * and the tax itself) for the regular price, the pro-rated part and the whole contract, plus a
 * currency code.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class PriceBreakdownDto
    {
        [JsonProperty("priceId")]
        public string PriceId { get; set; }

        [JsonProperty("productVariantId")]
        public int ProductVariantId { get; set; }

        [JsonProperty("productTypeId")]
        public int ProductTypeId { get; set; }

        /// <summary>
        /// Amounts are decimal, so base-ten currency values such as 0.10 stay exact. This class
        /// does not check that AmountExcl plus TaxAmount equals AmountIncl.
        /// </summary>
        [JsonProperty("amountExcl")]
        public decimal AmountExcl { get; set; }

        [JsonProperty("amountIncl")]
        public decimal AmountIncl { get; set; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get; set; }

        [JsonProperty("locationNumber")]
        public int LocationNumber { get; set; }

        /// <summary>
        /// Pro-rate start and end dates are raw strings, so they are not parsed here and keep the
        /// payload's own format.
        /// </summary>
        [JsonProperty("proRateStartDate")]
        public string ProRateStartDate { get; set; }

        [JsonProperty("proRateEndDate")]
        public string ProRateEndDate { get; set; }

        [JsonProperty("proRateAmountDueExcl")]
        public decimal ProRateAmountDueExcl { get; set; }

        [JsonProperty("proRateAmountDueIncl")]
        public decimal ProRateAmountDueIncl { get; set; }

        [JsonProperty("proRateTaxAmount")]
        public decimal ProRateTaxAmount { get; set; }

        [JsonProperty("totalContractAmountDueExcl")]
        public decimal TotalContractAmountDueExcl { get; set; }

        [JsonProperty("totalContractAmountDueIncl")]
        public decimal TotalContractAmountDueIncl { get; set; }

        [JsonProperty("totalContractTaxAmount")]
        public decimal TotalContractTaxAmount { get; set; }

        /// <summary>
        /// The amounts carry no currency of their own; this code is the only place it is recorded.
        /// </summary>
        [JsonProperty("currencyId")]
        public string CurrencyId { get; set; }
    }
}
