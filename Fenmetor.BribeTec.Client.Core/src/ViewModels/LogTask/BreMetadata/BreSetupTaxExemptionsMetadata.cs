/*
 * Typed view over a business-rule template for tax exemption setup. It exposes only a Description
 * string field, which stays null when the DTO is null.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;

public class BreSetupTaxExemptionsMetadata : BreMetadataBase
{
    public BreSetupTaxExemptionsMetadata(BreTemplateDto dto)
        : base(dto)
    {
    }

    public BreStringFieldProperty Description { get; set; }

    protected override void Init(BreTemplateDto dto)
    {
        if (dto == null)
        {
            return;
        }

        base.Init(dto);
        Description = new BreStringFieldProperty(dto.TryGetProperty(nameof(Description)));
    }
}
