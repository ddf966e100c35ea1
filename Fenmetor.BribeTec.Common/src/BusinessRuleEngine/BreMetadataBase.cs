namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    /// <summary>
    /// A business rule class which stays upon creation but which may not apply to the whole transaction.
    /// Such class accepts <see cref="BreTemplateDto"/>, distributes the data amongst properties.
    /// </summary>
    public abstract class BreMetadataBase : IBreMetadata
    {
        /// <summary>
        /// Calls a virtual method from the base constructor, so derived overrides run before
        /// derived field initialisers and constructor bodies.
        /// </summary>
        protected BreMetadataBase(BreTemplateDto dto)
        {
            Init(dto);
        }

        protected virtual void Init(BreTemplateDto dto)
        {
            
        }
    }
}
