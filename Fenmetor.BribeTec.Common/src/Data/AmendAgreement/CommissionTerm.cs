/*
 * Describes a term range in months together with its commission tiers, keyed by tier name. Three
 * FromDto overloads build it. The first takes a CommissionTermDto, and the second takes a
 * BreRelationshipDto, whose nullable month bounds default to 0. The third groups a flat sequence
 * of CommissionTierDto into one term per distinct minimum and maximum pair.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    using System.Collections.Generic;
    using System.Linq;

    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data.Service;

    public class CommissionTerm
    {
        public int MinTermInMonths { get; set; }

        public int MaxTermInMonths { get; set; }

        /// <summary>
        /// Returns "M2M" when MinTermInMonths is at least 1000 and MaxTermInMonths is at most 1001,
        /// and otherwise the minimum followed by "+". For example, 1000/1001 gives "M2M", 1000/1200
        /// gives "1000+" and 12/24 gives "12+".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.MinTermInMonths >= 1000 && !(this.MaxTermInMonths > 1001))
                {
                    return "M2M";
                }

                return $"{this.MinTermInMonths}+";
            }
        }

        public Dictionary<string, CommissionTier> CommissionTiers { get; set; }

        public static CommissionTerm FromDto(CommissionTermDto source)
        {
            if (source == null)
            {
                return null;
            }

            var term = new CommissionTerm();
            term.MinTermInMonths = source.MinTermInMonths;
            term.MaxTermInMonths = source.MaxTermInMonths;
            // ToDictionary throws if CommissionTiers is null or if two tiers share a name, so tier
            // names must be unique within a term.
            term.CommissionTiers = source.CommissionTiers.ToDictionary(tier => tier.CommissionTierName, tier => CommissionTier.FromDto(tier));
            return term;
        }

        public static CommissionTerm FromDto(BreRelationshipDto source)
        {
            if (source == null)
            {
                return null;
            }

            var term = new CommissionTerm();
            term.MinTermInMonths = source.MinTermInMonths.GetValueOrDefault();
            term.MaxTermInMonths = source.MaxTermInMonths.GetValueOrDefault();
            // Here the keys are the tiers' DisplayName, the same value the BreTierPriceDto
            // overload of CommissionTier.FromDto stores as CommissionTierName.
            term.CommissionTiers = source.CommissionTiers.ToDictionary(tier => tier.DisplayName, tier => CommissionTier.FromDto(tier));
            return term;
        }

        public static IEnumerable<CommissionTerm> FromDto(IEnumerable<CommissionTierDto> source)
        {
            if (source == null)
            {
                return null;
            }

            // The anonymous key compares by value, so tiers with equal minimum and maximum months
            // land in one term. The query is deferred, so grouping and dictionary building rerun
            // on each enumeration of the result.
            var groups = source.GroupBy(ttp => new
                                                   {
                                                       ttp.MinimumTermInMonths,
                                                       ttp.MaximumTermInMonths
                                                   });
            var terms = groups.Select(
                group => new CommissionTerm
                             {
                                 MinTermInMonths = group.Key.MinimumTermInMonths,
                                 MaxTermInMonths = group.Key.MaximumTermInMonths,
                                 CommissionTiers = group.ToDictionary(
                                     tier => tier.CommissionTierName,
                                     tier => CommissionTier.FromDto(tier))
                             });

            return terms;
        }
    }
}
