/*
 * A termination reason with id, description and named boolean options, mapped from
 * TerminationReasonDto.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System.Collections.Generic;

    using Fenmetor.BribeTec.Common.Data.Service;

    public class TerminationReason
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public Dictionary<string, bool> Options { get; set; }

        /// <summary>
        /// Null input returns null. Options takes the DTO's dictionary reference itself rather than
        /// a copy, so changes through either object are seen by both.
        /// </summary>
        public static TerminationReason FromDto(TerminationReasonDto source)
        {
            if (source == null)
            {
                return null;
            }

            var terminationReason = new TerminationReason
                                        {
                                            Id = source.Id,
                                            Description = source.Description,
                                            Options = source.Options
                                        };

            return terminationReason;
        }
    }
}
