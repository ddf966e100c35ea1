/*
 * Typed view over a business-rule template for a retainer transfer request. Init collects the
 * template's reason relationships into Reasons and wraps the Reason, Email and Description
 * properties as string fields. A null DTO leaves everything unset.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.LogTask;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;

public class BreRequestRetainerTransferMetadata : BreMetadataBase
{
    public BreRequestRetainerTransferMetadata(BreTemplateDto dto)
        : base(dto)
    {
    }

    public IEnumerable<Reason> Reasons { get; set; }

    public BreStringFieldProperty Reason { get; set; }
    public BreStringFieldProperty Email { get; set; }
    public BreStringFieldProperty Description { get; set; }

    protected override void Init(BreTemplateDto dto)
    {
        if (dto == null)
        {
            return;
        }

        base.Init(dto);
        // Without relationships, Reasons stays null rather than becoming empty. Only relationships
        // of type "RequestRetainerTransferReason" are kept, each converted with Reason.FromDto.
        if (dto.Relationships != null)
        {
            Reasons = dto.Relationships.Where(x =>
                    x.RelationshipType == "RequestRetainerTransferReason")?
                .Select(global::Fenmetor.BribeTec.Common.Data.LogTask.Reason.FromDto).ToList();
        }

        Reason = new BreStringFieldProperty(dto.TryGetProperty(nameof(Reason)));
        Email = new BreStringFieldProperty(dto.TryGetProperty(nameof(Email)));
        Description = new BreStringFieldProperty(dto.TryGetProperty(nameof(Description)));
    }
}
