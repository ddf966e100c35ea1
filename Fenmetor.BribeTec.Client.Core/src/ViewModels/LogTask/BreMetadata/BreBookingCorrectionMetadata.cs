/*
 * Turns a booking-correction business-rule template into typed fields: the base template data, a
 * list of reasons taken from the template's relationships, and string fields for the reason,
 * booking reference and description.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata
{
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data.LogTask;
    using System.Collections.Generic;
    using System.Linq;

    public class BreBookingCorrectionMetadata : BreMetadataBase
    {
        public BreBookingCorrectionMetadata(BreTemplateDto dto)
            : base(dto)
        {
        }

        public IEnumerable<Reason> Reasons { get; set; }

        public BreStringFieldProperty Reason { get; set; }

        public BreStringFieldProperty TitanBookingReference { get; set; }

        public BreStringFieldProperty Description { get; set; }

        protected override void Init(BreTemplateDto dto)
        {
            // A null template skips the base initialisation and leaves every property unset.
            if (dto == null)
                return;

            base.Init(dto);

            if (dto.Relationships != null)
            {
                // Only relationships whose type is exactly "BookingCorrectionReason" become Reason
                // objects. The type name is fully qualified because the Reason property shadows
                // it. If Relationships is null, Reasons keeps its previous value.
                Reasons = dto.Relationships.Where(x => x.RelationshipType == "BookingCorrectionReason").Select(Fenmetor.BribeTec.Common.Data.LogTask.Reason.FromDto).ToList();
            }

            // Lookup keys come from nameof, so renaming a property changes the key read from the
            // template.
            Reason = new BreStringFieldProperty(dto.TryGetProperty(nameof(Reason)));
            TitanBookingReference = new BreStringFieldProperty(dto.TryGetProperty(nameof(TitanBookingReference)));
            Description = new BreStringFieldProperty(dto.TryGetProperty(nameof(Description)));
        }
    }
}
