/*
 * Holds the number-of-occupants template fields, each wrapped from one template entry: the booking
 * reference and description as strings, the occupant count as an integer, and an effective date.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata
{
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;

    public class BreNumberOfOccupantsMetadata : BreMetadataBase
    {
        public BreNumberOfOccupantsMetadata(BreTemplateDto dto) : base(dto)
        {
        }

        /// <summary>
        /// Passes a fresh empty template so the type can be created without any template data.
        /// </summary>
        public BreNumberOfOccupantsMetadata() : base(new BreTemplateDto())
        {
        }

        public BreStringFieldProperty TitanBookingReference { get; set; }

        public BreStringFieldProperty Description { get; set; }

        public BreIntFieldProperty NumberOfOccupants { get; set; }

        public BreDateTimeFieldProperty EffectiveDate { get; set; }

        protected override void Init(BreTemplateDto dto)
        {
            if (dto == null)
                return;

            base.Init(dto);

            TitanBookingReference = new BreStringFieldProperty(dto.TryGetProperty("TitanBookingReference"));
            Description = new BreStringFieldProperty(dto.TryGetProperty("Description"));
            // Reads the key "Occupants", not the property name, so the two must not be assumed to
            // match.
            NumberOfOccupants = new BreIntFieldProperty(dto.TryGetProperty("Occupants"));
            EffectiveDate = new BreDateTimeFieldProperty(dto.TryGetProperty("EffectiveDate"));
        }
    }
}
