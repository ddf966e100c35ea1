namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    /// <summary>
    /// Marks a rule template read from the business rule engine's "ruletemplates" list.
    /// </summary>
    public interface IBusinessRuleEngineTemplate
    {
    }

    /// <summary>
    /// Marks the business-rule metadata built from a rule template.
    /// </summary>
    public interface IBreMetadata
    {
    }
}
