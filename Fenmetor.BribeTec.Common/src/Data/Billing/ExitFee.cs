/*
 * Holds an exit fee for a service, copied from an ExitFeeDto, and formats a description line with
 * the attached currency.
 */
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    public class ExitFee
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public decimal Value { get; set; }

        public decimal OriginalValue { get; set; }

        public bool AutoWaived { get; set; }

        public bool CanWaive { get; set; }

        public bool CustomerCanWaive { get; set; }

        /// <summary>
        /// Defaults to true and is not copied from or to the DTO.
        /// </summary>
        public bool IncludeExitFee { get; set; } = true;

        public Service.Currency Currency { get; set; }

        public int NumberOfDigits { get; set; }

        public int ServiceId { get; set; }

        public string ApplicableDate { get; set; }

        /// <summary>
        /// A Description of "Early exit" with a Value of 50 gives "Adding Early exit - " followed
        /// by 50 as formatted by the currency.
        /// </summary>
        public string FormattedDescriptionAndAmount => "Adding " + Description + " - " + Currency.FormatValue(Value, NumberOfDigits);

        /// <summary>
        /// Returns null for null input. Currency, NumberOfDigits and IncludeExitFee keep their
        /// defaults because the DTO supplies none of them.
        /// </summary>
        public static ExitFee FromDto(Service.ExitFeeDto source)
        {
            if (source == null)
            {
                return null;
            }

            var exitFee = new ExitFee
            {
                Name = source.Name,
                Description = source.Description,
                Value = source.Value,
                CustomerCanWaive = source.CustomerCanWaive,
                OriginalValue = source.OriginalValue,
                CanWaive = source.CanWaive,
                ServiceId = source.ServiceId,
                AutoWaived = source.AutoWaived,
                ApplicableDate = source.ApplicableDate
            };

            return exitFee;
        }
    }
}
