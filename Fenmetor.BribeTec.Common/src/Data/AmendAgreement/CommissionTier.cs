/*
 * Holds one commission tier's id, name and renewal price, mapped from either a CommissionTierDto
 * or a BreTierPriceDto.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Extensions;

    public class CommissionTier
    {
        public int CommissionTierId { get; set; }

        public string CommissionTierName { get; set; }

        public decimal RenewalPrice { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDecimals { get; set; }

        /// <summary>
        /// Neither FromDto overload sets Currency or NumberOfDecimals, so a caller must assign them
        /// before this text carries a currency and precision.
        /// </summary>
        public string FormattedRenewalPrice => this.Currency.FormatValue(this.RenewalPrice, this.NumberOfDecimals);

        public static CommissionTier FromDto(CommissionTierDto source)
        {
            if (source == null)
            {
                return null;
            }

            var tier = new CommissionTier
                           {
                               CommissionTierId = source.CommissionTierId,
                               CommissionTierName = source.CommissionTierName,
                               RenewalPrice = source.RenewalPrice
                           };

            return tier;
        }

        /// <summary>
        /// The DTO's DisplayName becomes the tier name and a null RenewalPrice becomes 0; null
        /// input returns null, as in the other overload.
        /// </summary>
        public static CommissionTier FromDto(BreTierPriceDto source)
        {
            if (source == null)
            {
                return null;
            }

            var tier = new CommissionTier
                           {
                               CommissionTierId = source.CommissionTierId,
                               CommissionTierName = source.DisplayName,
                               RenewalPrice = source.RenewalPrice.GetValueOrDefault()
                           };

            return tier;
        }
    }
}
