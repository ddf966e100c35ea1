/*
 * Typed view over a business-rule template for payment allocation. Init wraps each template
 * property, looked up by the matching C# property name, in a typed field wrapper: Amount as
 * currency, PaymentDate as date-time, and the rest as strings. A null DTO returns before base
 * initialisation and leaves every field null.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;

public class BrePaymentAllocationMetadata : BreMetadataBase
{
    public BrePaymentAllocationMetadata(BreTemplateDto dto)
        : base(dto)
    {
    }

    public BreStringFieldProperty InvoiceNumber { get; set; }

    public BreDateTimeFieldProperty PaymentDate { get; set; }

    public BreCurrencyFieldProperty Amount { get; set; }

    public BreStringFieldProperty PaymentReference { get; set; }
    
    public BreStringFieldProperty Description { get; set; }
    public BreStringFieldProperty WithHoldingTax { get; set; }
    
    protected override void Init(BreTemplateDto dto)
    {
        if (dto == null)
        {
            return;
        }

        base.Init(dto);
        // The keys come from nameof, so renaming one of these properties also changes which
        // template property it reads.
        Amount = new BreCurrencyFieldProperty(dto.TryGetProperty(nameof(Amount)), null, 2);
        InvoiceNumber = new BreStringFieldProperty(dto.TryGetProperty(nameof(InvoiceNumber)));
        PaymentDate = new BreDateTimeFieldProperty(dto.TryGetProperty(nameof(PaymentDate)));
        PaymentReference = new BreStringFieldProperty(dto.TryGetProperty(nameof(PaymentReference)));
        Description = new BreStringFieldProperty(dto.TryGetProperty(nameof(Description)));
        WithHoldingTax = new BreStringFieldProperty(dto.TryGetProperty(nameof(WithHoldingTax)));
    }
}
