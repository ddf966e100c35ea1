/*
 * Carries a pricing result with renewal and minimum price, an error message and commission terms,
 * mapped from AgreementPriceResponseDto.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    using System.Collections.Generic;

    using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;

    public class AgreementPriceResponse
    {
        public int PricingLogId { get; set; }

        public decimal RenewalPrice { get; set; }

        public decimal MinimumPrice { get; set; }

        public string ErrorMessage { get; set; }

        public IEnumerable<CommissionTerm> CommissionTerms { get; set; }

        /// <summary>
        /// A null DTO returns null. The flat tier list goes through the sequence overload of
        /// CommissionTerm.FromDto, the only one returning a sequence, which groups tiers by term
        /// range. A null list leaves CommissionTerms null. Because that grouping is deferred, a
        /// duplicate tier name throws only when CommissionTerms is enumerated.
        /// </summary>
        public static AgreementPriceResponse FromDto(AgreementPriceResponseDto source)
        {
            if (source == null)
            {
                return null;
            }

            return new AgreementPriceResponse
                       {
                           PricingLogId = source.PricingLogId,
                           RenewalPrice = source.RenewalPrice,
                           MinimumPrice = source.MinimumPrice,
                           ErrorMessage = source.ErrorMessage,
                           CommissionTerms = CommissionTerm.FromDto(source.CommissionTiers)
                       };
        }
    }
}
